/*
 * Abstract content base for form items, adding a label alignment setting.
 */
using System;
using Sysazo.Core.Model;

namespace Sysazo.Lemoon.Modules.FormModule
{
    [Author("Sysazo Software")]
    [Serializable]
    public abstract class FormContent : Content
    {
        public string LabelAlignment { get; set; }
    }
}
