using System;
using System.IO;
using System.ServiceModel.Syndication;
using System.Web.Script.Serialization;

using Sysazo.Core.Properties;
using Sysazo.Core.Services;

namespace Sysazo.Core.Model
{
	/// <summary>
	/// Represents a file that has been uploaded into the application. Use the Name property for the
	/// visible display name in the user interface.
	/// </summary>
	[Serializable]
	[Render(Name = "Document_Name", Description = "Document_Description", ResourceType = typeof(Resources))]
	[DefaultValues(new object[] { "IsEnabled", true, "IsSearchable", false, "DisplayInMenu", DisplayInMenu.Never })]
	[Author("Sysazo Software")]
    [Icon("file")]
    public class Document : Content
	{
		// Not serialized; a deserialized document has no stream until one is set again.
		[NonSerialized]
		private Stream _stream;

		public Document()
		{
		}

		public Guid BlobID { get; internal set; }

        /// <summary>
        /// Gets or sets the name of the blob.
        /// </summary>
        /// <value>The name of the blob.</value>
        internal string BlobName{ get; set; }

		// HTTP entity tags are quoted strings, e.g. "0f8fad5b-d9cb-469f-a169-4e7e2d1e5c2a", with
		// the GUID lowercase and hyphenated.
		internal string ETag { get { return "\"" + BlobID.ToString("D").ToLower() + "\""; } }

		[Render(Name = "Document_Title_Name", ResourceType = typeof(Resources))]
		public override string Title { get; set; }

		// Alias for Title; setting either changes both.
		public string Name
		{
			get { return Title; }
			set { Title = value; }
		}

		[Persisted]
		[Render(Weight = 10, Name = "Document_Description_Name", Description = "Document_Description_Description", ResourceType = typeof(Resources))]
		public string Description { get; set; }

		public long Size { get; internal set; }

		[ScriptIgnore]
		public Stream Stream
		{
			// Only the setter is public, so outside code can supply content but not read it back.
			internal get { return _stream; }
			set { _stream = value; }
		}

		#region IFeedable Members

        // showFull is not used. The description goes out as plain text, not HTML.
        public override SyndicationItem AutoFeedItem(bool showFull)
        {
            return new SyndicationItem
                   {
                       Title = new TextSyndicationContent(Title),
                       Content = new TextSyndicationContent(Description, TextSyndicationContentKind.Plaintext)
                   };
        }
        

		#endregion
	}
}
