// Stand-in for SLAM's field types (Slam.FieldTypes): the "Slam Field" with its custom properties (UserControl
// names the SlamFieldControl type that renders it, FieldActions the DisplayNames of its actions, ';'-separated),
// the field control base, which copies those properties onto its same-named public properties and runs the
// field's actions, the SLAM ID field control, and the field actions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Slam.SharePoint;

namespace Slam.FieldTypes
{
	public class SlamField : SPField
	{
		public SlamField(SPFieldCollection fields, string fieldName) : base(fields, "Slam Field", fieldName) { }

		public SlamField(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }

		// Kept as one custom property of the field; a copy of the field gets its own on first use.
		public Dictionary<string, object> CustomProperties
		{
			get
			{
				var bag = GetCustomProperty("SlamProperties") as PropertyBag;
				if (bag == null || bag.Owner != this) SetCustomProperty("SlamProperties", bag = new PropertyBag(this, bag));
				return bag;
			}
		}

		public string UserControl
		{
			get { return GetCustomPropertyValue("UserControl") as string ?? ""; }
			set { CustomProperties["UserControl"] = value; }
		}

		public object GetCustomPropertyValue(string name)
		{
			object value;
			return CustomProperties.TryGetValue(name, out value) ? value : null;
		}

		public void SetCustomProperty(string name, System.Type type, object value)
		{
			CustomProperties[name] = value == null || type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type);
		}

		public void SetRichTextMode(bool richText, SPRichTextMode mode)
		{
			CustomProperties["RichText"] = richText;
			CustomProperties["RichTextMode"] = mode;
		}

		public override BaseFieldControl FieldRenderingControl
		{
			get
			{
				var type = System.Type.GetType(UserControl);
				var control = type == null ? null : (BaseFieldControl)Activator.CreateInstance(type);
				if (control != null) control.FieldName = InternalName;
				return control;
			}
		}

		class PropertyBag : Dictionary<string, object>
		{
			internal readonly SlamField Owner;

			internal PropertyBag(SlamField owner, PropertyBag from) : base(from ?? new Dictionary<string, object>()) { Owner = owner; }
		}
	}

	public class SlamFieldControl : BaseFieldControl
	{
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			var field = Field as SlamField;
			foreach (var p in field == null ? new Dictionary<string, object>() : field.CustomProperties)
			{
				var property = GetType().GetProperty(p.Key, BindingFlags.Public | BindingFlags.Instance);
				if (property != null && property.CanWrite && p.Value != null)
					property.SetValue(this, property.PropertyType.IsInstanceOfType(p.Value) ? p.Value : Convert.ChangeType(p.Value, property.PropertyType), null);
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			SlamFieldActionContext.Run(this);
		}
	}

	// The SLAM ID of the form's item; on a new item the id it will get (kept across redirects in the query
	// string "SlamId", base64).
	public class SlamIdFieldControl : BaseFieldControl
	{
		string value;

		public override object Value
		{
			get
			{
				var query = Page == null ? null : Page.Request.QueryString["SlamId"];
				value = value ?? (ListItem != null && ListItem.ID > 0 ? ListItem.GetUniqueId() : null)
					?? (query != null ? Encoding.UTF8.GetString(Convert.FromBase64String(query)) : ControlMode == SPControlMode.New ? Guid.NewGuid().ToString() : null);
				return value;
			}
			set { this.value = Convert.ToString(value); }
		}

		// The page's SLAM ID control.
		public static SlamIdFieldControl GetCurrent(Control page)
		{
			foreach (Control c in page.Controls)
			{
				var found = c as SlamIdFieldControl ?? GetCurrent(c);
				if (found != null) return found;
			}
			return null;
		}

	}

	public interface ISlamFieldAction
	{
		void Run(SlamFieldActionContext context);
	}

	[Flags]
	public enum SlamFieldActionType { Display = 1, New = 2, Save = 4 }

	[AttributeUsage(AttributeTargets.Class)]
	public class SlamFieldActionAttribute : Attribute
	{
		public string DisplayName { get; set; }
		public bool Synchronous { get; set; }
		public SlamFieldActionType ActionType { get; set; }
	}

	// Display actions run when the field control loads; New actions after SLAM creates the new form's item,
	// Save actions after SLAM creates or updates the form's item.
	public class SlamFieldActionContext
	{
		static Dictionary<string, System.Type> actions;

		public HttpContext HttpContext { get; private set; }
		public BaseFieldControl FieldControl { get; private set; }
		public SPField Field { get; private set; }
		public string SlamId { get; private set; }
		public SPContext SPContext { get; private set; }
		public string FormUrl { get; private set; }

		internal static void Run(BaseFieldControl control)
		{
			var field = control.Field as SlamField;
			var names = field == null ? null : field.GetCustomPropertyValue("FieldActions") as string;
			actions = actions ?? AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); } })
				.Where(t => typeof(ISlamFieldAction).IsAssignableFrom(t) && !t.IsAbstract && Attribute(t) != null && Attribute(t).DisplayName != null)
				.GroupBy(t => Attribute(t).DisplayName).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
			foreach (var name in (names ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()).Where(actions.ContainsKey))
			{
				var kind = Attribute(actions[name]).ActionType;
				var action = (ISlamFieldAction)Activator.CreateInstance(actions[name]);
				var slamIdControl = control.Page == null ? null : SlamIdFieldControl.GetCurrent(control.Page);
				if ((kind & SlamFieldActionType.Display) != 0)
					action.Run(Create(control, control.ItemId > 0 ? control.ListItem.GetUniqueId() : slamIdControl == null ? null : Convert.ToString(slamIdControl.Value)));
				if (control.List != null && (kind & (control.ControlMode == SPControlMode.New ? SlamFieldActionType.New | SlamFieldActionType.Save : control.ControlMode == SPControlMode.Edit ? SlamFieldActionType.Save : 0)) != 0)
					SlamContext.Get(control.List).Register(control.ControlMode == SPControlMode.New ? SlamEvent.AfterCreate : SlamEvent.ItemUpdated, i => action.Run(Create(control, i.GetUniqueId())));
			}
		}

		static SlamFieldActionAttribute Attribute(System.Type t) { return (SlamFieldActionAttribute)System.Attribute.GetCustomAttribute(t, typeof(SlamFieldActionAttribute)); }

		static SlamFieldActionContext Create(BaseFieldControl control, string slamId)
		{
			var http = HttpContext.Current;
			return new SlamFieldActionContext { HttpContext = http, FieldControl = control, Field = control.Field, SlamId = slamId, SPContext = SPContext.Current, FormUrl = http == null ? null : http.Request.Url.ToString() };
		}
	}
}
