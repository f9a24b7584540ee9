/*
 * Two enums with identical members and explicit values: ButtonLeft 0, ButtonRight 1.
 */
namespace PelriDor {
    using System.Windows.Forms;

    public enum TzButtonEditStyle {
        ButtonLeft = 0,
        ButtonRight = 1
    }

    public enum TableButtonEditStyle {
        ButtonLeft = 0,
        ButtonRight = 1
    }
}
