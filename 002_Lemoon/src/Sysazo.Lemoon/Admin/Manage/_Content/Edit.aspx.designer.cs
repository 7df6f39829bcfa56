namespace Sysazo.Lemoon.Admin.Manage._Content
{
    
    
    /// <summary>
    /// Edit class.
    /// </summary>
    /// <remarks>
    /// Auto-generated partial class.
    /// </remarks>
    public partial class Edit
    {
        /// <summary>
        /// definition control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Fieldset definition;
        
        /// <summary>
        /// def control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.Repeater def;
        
        /// <summary>
        /// properties control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Fieldset properties;
        
        /// <summary>
        /// name control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Sysazo.Lemoon.Web.UI.WebControls.LabelField name;
        
        /// <summary>
        /// description control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Sysazo.Lemoon.Web.UI.WebControls.LabelField description;
        
        /// <summary>
        /// template control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Sysazo.Lemoon.Web.UI.WebControls.SelectField template;
        
        /// <summary>
        /// commenting control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.RadioField commenting;
        
        /// <summary>
        /// category control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Sysazo.Lemoon.Web.UI.WebControls.RadioButtonsField category;
        
        /// <summary>
        /// allowedChildrenContainer control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl allowedChildrenContainer;
        
        /// <summary>
        /// allowedChildren control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl allowedChildren;
        
        /// <summary>
        /// displayinmenu control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Sysazo.Lemoon.Web.UI.WebControls.BooleanField displayinmenu;
        
        /// <summary>
        /// displayintree control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Sysazo.Lemoon.Web.UI.WebControls.BooleanField displayintree;
        
        /// <summary>
        /// displayinsitemap control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Sysazo.Lemoon.Web.UI.WebControls.BooleanField displayinsitemap;
        
        /// <summary>
        /// indexed control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Sysazo.Lemoon.Web.UI.WebControls.BooleanField indexed;
        
        /// <summary>
        /// tagging control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Sysazo.Lemoon.Web.UI.WebControls.BooleanField tagging;
        
        /// <summary>
        /// enabled control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Sysazo.Lemoon.Web.UI.WebControls.BooleanField enabled;
        
        /// <summary>
        /// save control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Button save;
        
        /// <summary>
        /// cancel control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Anchor cancel;
        
        /// <summary>
        /// codeField control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Sysazo.Lemoon.Web.UI.Admin.WebControls.Fieldset codeField;
        
        /// <summary>
        /// code control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.Literal code;
    }
}
