<%@ Control Language="C#" %>
<%-- Stand-in for SharePoint 2010's InputFormControl.ascx (_controltemplates): one labelled row of a
     settings page, its controls in Template_Control (single instance: the page's fields reach them). --%>
<script runat="server">
public string LabelText { get; set; }

[TemplateInstance(TemplateInstance.Single)]
public ITemplate Template_Control { get; set; }

protected override void OnInit(EventArgs e)
{
	base.OnInit(e);
	if (Template_Control != null)
		Template_Control.InstantiateIn(this);
}

protected override void Render(HtmlTextWriter writer)
{
	writer.Write(HttpUtility.HtmlEncode(LabelText) + " ");
	RenderChildren(writer);
}
</script>
