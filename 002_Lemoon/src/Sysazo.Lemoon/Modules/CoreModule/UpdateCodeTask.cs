/*
 * Startup task that regenerates the Code text of each generated, loaded content type via ToCode
 * and saves the type only when the text changed. Each type is handled in its own try block, so a
 * failure is logged with the type's ID and the loop moves on to the rest.
 */
namespace Sysazo.Lemoon.Modules.CoreModule
{
    using System;
    using System.Linq;
    using System.Reflection;

    using Sysazo.Core;
    using Sysazo.Core.Services;
    using Sysazo.Lemoon.Helpers;

    using log4net;
    [Serializable]
    public class UpdateCodeTask : IBootStrapperTask
    {
        #region Constructors and Destructors

        public UpdateCodeTask(ContentTypeService contentTypeService)
        {
            this._contentTypeService = contentTypeService;
        }

        #endregion

        #region Public Methods

        public void Startup()
        {
            // Types that are not generated, or not loaded, are skipped.
            var contentTypes = from x in this._contentTypeService.GetAll()
                               where x.IsGenerated && x.IsLoaded
                               select x;

            foreach (var contentType in contentTypes)
            {
                try
                {
                    var code = contentType.ToCode();
                    // Comparing first avoids an Update call for types whose code is already
                    // current.
                    if (contentType.Code != code)
                    {
                        contentType.Code = code;
                        this._contentTypeService.Update(contentType);
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Failed to update Code property for " + contentType.ID, ex);
                }
            }
        }

        public void Shutdown()
        {
        }

        #endregion

        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ContentTypeService _contentTypeService;

        #endregion
    }
}
