using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PelriDor;
using Xunit;

namespace Obbenix.Tests.PelriDor
{
    public class TzFormTests
    {
        private class StepsForm : TzForm
        {
            public readonly List<string> Steps = new List<string>();
            public TzButton Button;

            public StepsForm() : base(false, true)
            {
                InitForm();
            }

            protected override void InitForm()
            {
                base.InitForm();
                Steps.Add("InitForm");
                Button = new TzButton { Text = "OK" };
                Controls.Add(Button);
            }

            protected override void Localization()
            {
                base.Localization();
                Steps.Add("Localization");
                Button.TextID = 520000;
            }

            protected override void ApplySchema()
            {
                base.ApplySchema();
                Steps.Add("ApplySchema");
            }

            protected override void OnShowed(EventArgs e)
            {
                base.OnShowed(e);
                Steps.Add("OnShowed");
            }

            protected override void DoneForm()
            {
                Steps.Add("DoneForm");
                base.DoneForm();
            }
        }

        [Fact]
        public void ShowingAndClosingRunsTheStepsInOrder()
        {
            StepsForm form = new StepsForm();
            form.ShowInTaskbar = false;
            form.Show();
            for (int i = 0; i < 50 && !form.Steps.Contains("OnShowed"); i++)
                Application.DoEvents();
            form.Close();

            Assert.Equal(new[] { "InitForm", "Localization", "ApplySchema", "OnShowed", "DoneForm" }, form.Steps);
            Assert.Equal("OK", form.Button.Text);
            Assert.Equal(520000, form.Button.TextID);
        }
    }
}
