/*
 * Provides the setup page for a sleep action, bound to a SleepSettings object that holds one
 * integer, SleepTime. Setup loads SleepTime into the up-down control, and every later change
 * writes the value back. CanSave always accepts the settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PelriDor;
using IxtaVik;

namespace RenvaVex
{
    public class SleepSetup : UserControl, IAutomationActionSetup
    {
        private SleepSettings _Settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="SleepSetup"/> class.
        /// </summary>
        public SleepSetup()
        {
            // This call is required by the Windows.Forms Form Designer.
            InitializeComponent();
        }

        #region IAutomationActionSetup Members

        public Dictionary<string, Control> Setup(AutomationTask task, ISettings settings, IQueryManager manager, List<string> dbs, SetupHelper helper)
        {
            _Settings = settings as SleepSettings;
            // The settings must be a SleepSettings. The stored value has to lie within the
            // control's range, 0 to 1,000,000,000, or the assignment throws.
            ud_SleepTime.Value = _Settings.SleepTime;

            // Writes the control's value back even when the assignment raised no ValueChanged
            // because the value did not change.
            ApplySettings();

            return new Dictionary<string, Control>
            {
                {TzLocalization.CreateText(307056, "Sleep"), this}
            };
        }

        /// <summary>
        /// Adds no checks; the control's range already limits the values that can be entered.
        /// </summary>
        public string CanSave(AutomationTask task)
        {
            return null;
        }

        #endregion

        #region Private Members

        private void ud_SleePTime_ValueChanged(object sender, EventArgs e)
        {
            ApplySettings();
        }

        /// <summary>
        /// The null check covers ValueChanged firing before Setup has bound the settings.
        /// </summary>
        private void ApplySettings()
        {
            if (_Settings != null)
                _Settings.SleepTime = (int)ud_SleepTime.Value;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ud_SleepTime = new System.Windows.Forms.NumericUpDown();
            this.lbl_Sleep = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.ud_SleepTime)).BeginInit();
            this.SuspendLayout();
            // 
            // ud_SleepTime
            // 
            this.ud_SleepTime.Location = new System.Drawing.Point(116, 4);
            this.ud_SleepTime.Maximum = new decimal(new int[] {
            1000000000,
            0,
            0,
            0});
            this.ud_SleepTime.Name = "ud_SleepTime";
            this.ud_SleepTime.Size = new System.Drawing.Size(120, 20);
            this.ud_SleepTime.TabIndex = 11;
            this.ud_SleepTime.Value = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.ud_SleepTime.ValueChanged += new System.EventHandler(this.ud_SleePTime_ValueChanged);
            // 
            // lbl_Sleep
            // 
            this.lbl_Sleep.Location = new System.Drawing.Point(4, 4);
            this.lbl_Sleep.Name = "lbl_Sleep";
            this.lbl_Sleep.Size = new System.Drawing.Size(106, 20);
            this.lbl_Sleep.TabIndex = 10;
            this.lbl_Sleep.Text = "Sleep time";
            this.lbl_Sleep.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // SleepSetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ud_SleepTime);
            this.Controls.Add(this.lbl_Sleep);
            this.Name = "SleepSetup";
            this.Size = new System.Drawing.Size(251, 29);
            ((System.ComponentModel.ISupportInitialize)(this.ud_SleepTime)).EndInit();
            this.ResumeLayout(false);
        }

        private IContainer components;
        private NumericUpDown ud_SleepTime;
        private Label lbl_Sleep;
        #endregion


    }
}
