using System.Text;

namespace PelriDor
{
  /// <summary>
  /// Значение в ячейке, редактируемой с помощью TableButtonEdit
  /// </summary>
  public class TableButtonEditValue: ITableButtonEditValue
  {
    /// <summary>
    /// Идентификатор элемента
    /// </summary>
    protected readonly int id = -1;

    /// <summary>
    /// Without an id the field stays -1, which ToString shows as an empty cell.
    /// </summary>
    public TableButtonEditValue()
    {
    }

    public TableButtonEditValue(int id)
    {
      this.id = id;
    }

    /// <summary>
    /// Возвращает массив с идентификаторами, связанными с данной ячейкой
    /// </summary>
    /// <returns></returns>
    public int[] GetIDs()
    {
      // Always a one-element array; an empty value yields { -1 }.
      return new int[] { id };
    }

    /// <summary>
    /// Возвращает строку для отображения
    /// </summary>
    public override string ToString()
    {
      if (id == -1)
        return "";

      return id.ToString();
    }
  }

  /// <summary>
  /// Cell value holding several IDs, shown comma-separated, e.g. { 3, 7 } gives "3, 7".
  /// </summary>
  public class TableButtonEditValues: ITableButtonEditValue
  {
    protected readonly int[] ids;

    public TableButtonEditValues(int[] ids)
    {
      this.ids = ids;
    }

    /// <summary>
    /// Возвращает массив с идентификаторами, связанными с данной ячейкой
    /// </summary>
    /// <returns></returns>
    public int[] GetIDs()
    {
      // Returns the array passed to the constructor itself, so changes by the caller show in this
      // value.
      return ids;
    }

    /// <summary>
    /// Возвращает строку для отображения
    /// </summary>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      // A null array throws here; an empty array gives an empty string.
      foreach (int i in ids)
      {
        if (sb.Length != 0)
          sb.Append(", ");

        sb.Append(i);
      }

      return sb.ToString();
    }
  }
}
