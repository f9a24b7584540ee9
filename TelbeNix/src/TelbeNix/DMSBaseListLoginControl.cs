/*
 * Exposes the base-list entries of the inherited fileSettings collection, and the field values of
 * one list looked up by its ListID. Both constructors build the component container that Dispose
 * later releases.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TelbeNix
{
	public class DMSBaseListLoginControl : DMSLoginControl
	{
		IContainer components;

		public DMSBaseListLoginControl()
			: base(null, null)
		{
			InitializeComponent();
		}

		public DMSBaseListLoginControl(IxtaVik.IQueryManager clientManager, DMSProfileSettings settings)
			: base(clientManager, settings)
		{
			InitializeComponent();
		}

		public List<BaseListDMSFileSettingsBase> GetLists()
		{
			// Entries that are not BaseListDMSFileSettingsBase are left out, as GetFields skips them.
			return fileSettings.OfType<BaseListDMSFileSettingsBase>().ToList();
		}

		public List<FieldValue> GetFields(BaseListDMSFileSettingsBase list)
		{
			// Single throws unless exactly one base-list entry has the given ListID, so duplicate
			// or unknown IDs fail here.
			return (fileSettings
				.Where(fs => fs is BaseListDMSFileSettingsBase && (fs as BaseListDMSFileSettingsBase).ListID == list.ListID)
				.Single() as BaseListDMSFileSettingsBase).FieldValues;
		}

		protected override void Dispose(bool disposing)
		{
			// components is set by InitializeComponent, which both constructors call.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new Container();
			AutoScaleMode = AutoScaleMode.Font;
		}
	}
}
