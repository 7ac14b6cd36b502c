// Stand-in for SharePoint 2010's form controls (Microsoft.SharePoint.WebControls): SPControl, SPControlMode,
// RenderingTemplate, TemplateContainer, TemplateBasedControl, FormComponent, FieldMetadata, BaseFieldControl,
// SaveButton and IFieldEditor. A control builds its children from the RenderingTemplate named by its
// DefaultTemplateName (DisplayTemplateName in Display mode), found in RenderingTemplate's registry, which a
// host fills with Register(id, template) or RegisterAll(control tree), e.g. from the controls of a loaded
// .ascx. List, item and form mode come from SPContext unless set. SaveButton's click validates the page's
// field controls, writes their values into the item and calls SaveItem.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
	public enum SPControlMode { Invalid = 0, Display = 1, Edit = 2, New = 3 }

	public class SPControl : Control
	{
		public static SPWeb GetContextWeb(HttpContext context) { var c = SPContext.GetContext(context); return c == null ? null : c.Web; }
		public static SPSite GetContextSite(HttpContext context) { var c = SPContext.GetContext(context); return c == null ? null : c.Site; }
	}

	[ParseChildren(true)]
	public class RenderingTemplate : Control
	{
		static readonly Dictionary<string, ITemplate> registry = new Dictionary<string, ITemplate>(StringComparer.OrdinalIgnoreCase);

		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(TemplateContainer))]
		public ITemplate Template { get; set; }

		public static void Register(string id, ITemplate template) { lock (registry) registry[id] = template; }

		// Registers every RenderingTemplate in a control tree (e.g. a loaded .ascx) under its ID.
		public static void RegisterAll(Control root)
		{
			var t = root as RenderingTemplate;
			if (t != null && t.ID != null && t.Template != null) Register(t.ID, t.Template);
			foreach (Control c in root.Controls) RegisterAll(c);
		}

		public static ITemplate GetTemplateByName(string name)
		{
			ITemplate t;
			lock (registry) return name != null && registry.TryGetValue(name, out t) ? t : null;
		}
	}

	public class TemplateContainer : Control, INamingContainer
	{
	}

	public class TemplateBasedControl : SPControl, INamingContainer
	{
		string templateName;

		protected virtual string DefaultTemplateName { get { return null; } }
		public virtual string TemplateName { get { return templateName ?? DefaultTemplateName; } set { templateName = value; } }
		public TemplateContainer TemplateContainer { get; private set; }

		protected virtual ITemplate DefaultTemplate { get { return null; } }

		// The template's controls are there whenever the control's children are asked for.
		public override ControlCollection Controls { get { EnsureChildControls(); return base.Controls; } }

		protected override void CreateChildControls()
		{
			Controls.Clear();
			TemplateContainer = new TemplateContainer();
			var template = RenderingTemplate.GetTemplateByName(TemplateName) ?? DefaultTemplate;
			if (template != null) template.InstantiateIn(TemplateContainer);
			Controls.Add(TemplateContainer);
		}
	}

	public class FormComponent : TemplateBasedControl
	{
		SPControlMode mode;
		SPList list;
		SPListItem item;
		SPWeb web;

		static SPContext RenderContext { get { return SPContext.Current; } }

		public virtual SPControlMode ControlMode
		{
			get
			{
				if (mode != SPControlMode.Invalid) return mode;
				var c = RenderContext;
				return c == null ? SPControlMode.Invalid : c.FormContext.FormMode;
			}
			set { mode = value; }
		}

		public SPWeb Web { get { return web ?? (list != null ? list.ParentWeb : RenderContext == null ? null : RenderContext.Web); } set { web = value; } }
		public SPList List { get { return list ?? (item != null ? item.ParentList : RenderContext == null ? null : RenderContext.List); } set { list = value; } }
		public SPListItem ListItem { get { return item ?? (RenderContext == null ? null : RenderContext.ListItem); } set { item = value; } }
		public int ItemId { get { return ListItem == null ? 0 : ListItem.ID; } }
	}

	public class FieldMetadata : FormComponent
	{
		SPField field;

		public string FieldName { get; set; }

		public SPField Field
		{
			get
			{
				if (field == null && FieldName != null && List != null && List.Fields.ContainsField(FieldName)) field = List.Fields.GetField(FieldName);
				return field;
			}
			set { field = value; if (value != null && FieldName == null) FieldName = value.InternalName; }
		}
	}

	public interface IFieldEditor
	{
		bool DisplayAsNewSection { get; }
		void InitializeWithField(SPField field);
		void OnSaveChange(SPField field, bool isNewField);
	}

	public class BaseFieldControl : FieldMetadata, IValidator
	{
		object value;
		bool valueSet;
		string displayTemplateName;

		public BaseFieldControl() { IsValid = true; }

		// Display mode renders this template, or without one the item's value as text.
		public virtual string DisplayTemplateName { get { return displayTemplateName; } set { displayTemplateName = value; } }

		public override string TemplateName
		{
			get { return ControlMode == SPControlMode.Display ? DisplayTemplateName : base.TemplateName; }
			set { base.TemplateName = value; }
		}

		// Set by a host when the rendered value comes from a cache and the template's controls are not read.
		public bool IsFieldValueCached { get; set; }
		public bool CanCacheRenderedFieldValue { get; set; }

		// The value held in the item (the field's default in a new form).
		public virtual object ItemFieldValue
		{
			get
			{
				var item = ListItem;
				if (item != null && Field != null && item.Fields.Contains(Field.Id)) return item.ID == 0 && item[Field.Id] == null ? Field.DefaultValue : item[Field.Id];
				return valueSet ? value : Field == null ? null : Field.DefaultValue;
			}
			set
			{
				var item = ListItem;
				if (item != null && Field != null && item.Fields.Contains(Field.Id)) item[Field.Id] = value;
				else { this.value = value; valueSet = true; }
			}
		}

		public object ListItemFieldValue
		{
			get { var item = ListItem; return item == null || Field == null || !item.Fields.Contains(Field.Id) ? null : item[Field.Id]; }
		}

		public virtual object Value
		{
			get { return valueSet ? value : ItemFieldValue; }
			set { this.value = value; valueSet = true; }
		}

		public bool IsValid { get; set; }
		public string ErrorMessage { get; set; }

		public virtual void Validate()
		{
			IsValid = true;
			if (ControlMode == SPControlMode.Display || Field == null || !Field.Required) return;
			var v = Value;
			if (v == null || v.ToString().Trim().Length == 0)
			{
				IsValid = false;
				ErrorMessage = "You must specify a value for this required field.";
			}
		}

		public virtual void UpdateFieldValueInItem() { ItemFieldValue = Value; }

		// The template's controls exist once the control has loaded.
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			EnsureChildControls();
		}

		protected override void Render(HtmlTextWriter output)
		{
			if (ControlMode == SPControlMode.Display && (TemplateContainer == null || TemplateContainer.Controls.Count == 0))
			{
				RenderFieldForDisplay(output);
				return;
			}
			base.Render(output);
			if (!IsValid && !string.IsNullOrEmpty(ErrorMessage))
				output.Write("<span class=\"ms-formvalidation\">" + HttpUtility.HtmlEncode(ErrorMessage) + "</span>");
		}

		protected virtual void RenderFieldForDisplay(HtmlTextWriter output)
		{
			var v = ItemFieldValue;
			output.Write(HttpUtility.HtmlEncode(Field == null ? Convert.ToString(v) : Field.GetFieldValueAsText(v)));
		}
	}

	// Saves the form's item: the page's field controls are validated and written into the item first.
	public class SaveButton : FormComponent
	{
		protected override string DefaultTemplateName { get { return "SaveButton"; } }

		protected override ITemplate DefaultTemplate { get { return new ButtonTemplate(this); } }

		class ButtonTemplate : ITemplate
		{
			readonly SaveButton owner;
			public ButtonTemplate(SaveButton owner) { this.owner = owner; }

			public void InstantiateIn(Control container)
			{
				var b = new Button { ID = "diidIOSaveItem", Text = "Save" };
				b.Click += owner.OnClick;
				container.Controls.Add(b);
			}
		}

		void OnClick(object sender, EventArgs e)
		{
			var controls = new List<BaseFieldControl>();
			Collect(Page ?? (Control)this, controls);
			foreach (var c in controls) c.Validate();
			if (controls.Any(c => !c.IsValid)) return;
			foreach (var c in controls.Where(c => c.ControlMode != SPControlMode.Display && c.ListItem == ListItem)) c.UpdateFieldValueInItem();
			SaveItem();
		}

		static void Collect(Control root, List<BaseFieldControl> found)
		{
			var f = root as BaseFieldControl;
			if (f != null) found.Add(f);
			foreach (Control c in root.Controls) Collect(c, found);
		}

		protected virtual bool SaveItem()
		{
			var item = ListItem;
			if (item == null) return false;
			item.Update();
			return true;
		}
	}
}
