using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SlamCms.SharePoint.Tagging
{
    /// <summary>
    /// TagTreeNode overrides the Tree Node inside the Tree View to allow changes to 
    /// the postbacks by providing a hidden field to use for postback identification.
    /// All tags are actually selected or unselected in js.
    /// </summary>
    class TagTreeNode : TreeNode
    {
        /// <summary>
        /// Enabled is kept in this separate bag and saved in slot 2 of the node's state array.
        /// </summary>
        StateBag _viewState;

        /// <summary>
        /// The ViewState used by the Control
        /// </summary>
        private StateBag ViewState
        {
            get
            {
                if (_viewState == null)
                {
                    _viewState = new StateBag();
                }
                // TreeNode.TrackViewState can't be overridden, so the bag starts tracking once the
                // node does.
                if (this.IsTrackingViewState && !((IStateManager)_viewState).IsTrackingViewState)
                    ((IStateManager)_viewState).TrackViewState();
                return _viewState;
            }
        }

        /// <summary>
        /// Determines whether or not the Tag can be selected in the WebControl
        /// </summary>
        public bool Enabled
        {
            get
            {
                bool enabled = true;
                // An unset Enabled reads as true.
                if (ViewState["Enabled"] != null)
                {
                    enabled = (bool)ViewState["Enabled"];
                }
                return enabled;
            }
            set
            {
                ViewState["Enabled"] = value;
            }
        }

        /// <summary>
        /// Initializes an instance of TagTreeNode
        /// </summary>
        public TagTreeNode() : base() { }

        /// <summary>
        /// Initializes an instance of TagTreeNode
        /// </summary>
        public TagTreeNode(string text) : base(text) { }

        /// <summary>
        /// Initializes an instance of TagTreeNode
        /// </summary>
        public TagTreeNode(string text, string value) : base(text, value) { }

        /// <summary>
        /// Initializes an instance of TagTreeNode
        /// </summary>
        public TagTreeNode(string text, string value, string imageUrl) : base(text, value, imageUrl) { }

        /// <summary>
        /// Initializes an instance of TagTreeNode
        /// </summary>
        public TagTreeNode(string text, string value, string imageUrl, string navigateUrl, string target) : base(text, value, imageUrl, navigateUrl, target) { }

        /// <summary>
        /// Renders an Input tag with the VALUE and ENABLED as comma delimited values.
        /// </summary>
        protected override void RenderPostText(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
            // The hidden value is "Value,Enabled", e.g. "42,True" or "42,False". A comma inside
            // Value makes the pair ambiguous to a reader that splits on commas.
            writer.AddAttribute(HtmlTextWriterAttribute.Value, this.Value.ToString() + "," + this.Enabled.ToString());
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();

            base.RenderPostText(writer);
        }

        /// <summary>
        /// Saves the values of changed properties to ViewState
        /// </summary>
        protected override object SaveViewState()
        {
            // State layout: [0] and [1] come from the base state and [2] is this node's bag.
            // LoadViewState reads the same layout.
            object[] baseState = (object[])base.SaveViewState();
            object[] state =
                new object[3];

            if (baseState != null)
            {
                state[0] = baseState[0];
                state[1] = baseState[1];
            }
            if (this.ViewState != null)
            {
                state[2] = ((IStateManager)this.ViewState).SaveViewState();
            }

            // Returns null when neither part has state, so nothing is stored for this node.
            if (baseState == null && state[2] == null)
            {
                return null;
            }
            else
            {
                return state;
            }
        }

        /// <summary>
        /// Loads the values of Javascript-retrieved properties to ViewState
        /// </summary>
        protected override void LoadViewState(object state)
        {
            // The base state receives the whole three-slot array, while only slot 2 is read here.
            base.LoadViewState(state);
            object[] arrState = (object[])state;

            if (arrState != null && arrState[2] != null)
            {
                ((IStateManager)this.ViewState).LoadViewState(arrState[2]);
            }
        }
    }
}
