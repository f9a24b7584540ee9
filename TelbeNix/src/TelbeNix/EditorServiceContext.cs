using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace TelbeNix
{
	/// <summary>
	/// Opens the UI type editor of a component's property from a designer verb, as the property
	/// grid does (System.Design's own EditorServiceContext is internal).
	/// </summary>
	internal class EditorServiceContext : ITypeDescriptorContext, IWindowsFormsEditorService
	{
		private readonly ComponentDesigner designer;
		private readonly PropertyDescriptor property;

		private EditorServiceContext(ComponentDesigner designer, PropertyDescriptor property)
		{
			this.designer = designer;
			this.property = property;
		}

		public static object EditValue(ComponentDesigner designer, object objectToChange, string propName)
		{
			PropertyDescriptor property = TypeDescriptor.GetProperties(objectToChange)[propName];
			EditorServiceContext context = new EditorServiceContext(designer, property);
			UITypeEditor editor = (UITypeEditor)property.GetEditor(typeof(UITypeEditor));
			object value = property.GetValue(objectToChange);
			object newValue = editor.EditValue(context, context, value);
			if (newValue != value)
				property.SetValue(objectToChange, newValue);
			return newValue;
		}

		public IContainer Container { get { return designer.Component.Site == null ? null : designer.Component.Site.Container; } }
		public object Instance { get { return designer.Component; } }
		public PropertyDescriptor PropertyDescriptor { get { return property; } }

		public object GetService(Type serviceType)
		{
			if (serviceType == typeof(ITypeDescriptorContext) || serviceType == typeof(IWindowsFormsEditorService))
				return this;
			ISite site = designer.Component.Site;
			return site == null ? null : site.GetService(serviceType);
		}

		public bool OnComponentChanging()
		{
			IComponentChangeService changes = (IComponentChangeService)GetService(typeof(IComponentChangeService));
			if (changes != null)
				changes.OnComponentChanging(designer.Component, property);
			return true;
		}

		public void OnComponentChanged()
		{
			IComponentChangeService changes = (IComponentChangeService)GetService(typeof(IComponentChangeService));
			if (changes != null)
				changes.OnComponentChanged(designer.Component, property, null, null);
		}

		public DialogResult ShowDialog(Form dialog)
		{
			IUIService ui = (IUIService)GetService(typeof(IUIService));
			return ui != null ? ui.ShowDialog(dialog) : dialog.ShowDialog();
		}

		public void DropDownControl(Control control)
		{
		}

		public void CloseDropDown()
		{
		}
	}
}
