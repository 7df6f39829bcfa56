/*
 * Manages the license key for administrators, and redirects any other user to the admin start
 * page. On the first request it warns when there is no license or its expiry date has passed, and
 * fills the field with the stored key. On submit the key must pass VerifyKey. If it equals the
 * stored key the license is updated, otherwise the key is registered as a new license. Success
 * redirects to the system page, and failure shows an alert.
 */
using System;
using Sysazo.Core.Helpers;
using Sysazo.Core.Model;
using Sysazo.Core.Services;
using Sysazo.Lemoon.Properties;
using Sysazo.Lemoon.Services;
using Sysazo.Lemoon.Web.UI.Admin;
using Sysazo.Lemoon.Web.UI.Admin.WebControls;
using Sysazo.Lemoon.Web.UI.WebControls;

namespace Sysazo.Lemoon.Admin.Upgrade
{
	public class _License : PageBase
	{
		private SetupService _installationService;
		private LicenseService _licenseService;

		protected Fieldset fieldset;
		protected TextField licenseField;
		protected Button updateButton;
		protected Anchor cancelButton;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			if (!User.IsAdmin)
				Response.Redirect("~/admin/default.aspx");

			// The services are resolved in OnInit, which runs before update_Click on a postback,
			// so the handler can rely on them.
			_installationService = ServiceLocator.Get<SetupService>();
			_licenseService = ServiceLocator.Get<LicenseService>();

			licenseField.Focus();

			// The field is filled only on the first request, so a value typed before a postback is
			// kept.
			if (!Page.IsPostBack)
			{
				var license = _licenseService.Get();

				if (license == null)
				{
					SetMessage(Resources.License_NoLicense, "alert", 0);
				}
				else
				{
					if (license.Expires.HasValue)
					{
						// A license without Expires never gets the expiry warning. Expiry is
						// checked against UTC time.
						if (license.Expires < DateTime.UtcNow)
							SetMessage(Resources.License_Expired, "alert", 0);
					}
				}

				if (license != null)
					licenseField.Value = license.Key;
			}
		}

		public void update_Click(object sender, EventArgs e)
		{
			// The admin check is repeated here in case the handler is reached without the OnInit
			// redirect.
			if (!Page.IsValid || !User.IsAdmin) return;

			if (!_licenseService.VerifyKey(licenseField.Value))
			{
				licenseField.ValidationError = Resources.ValidatorLicense;
				SetMessage(Resources.ValidationError, "alert", 5000);
				return;
			}

			var license = _licenseService.Get();

			// An unchanged key refreshes the existing license, and a different key is registered
			// as a new one.
			if (license != null && license.Key == licenseField.Value)
			{
				var updatedLicense = _licenseService.Update();
				
				if (updatedLicense != null)
				{
					Response.Redirect("~/admin/manage/system/default.aspx");
				}
				else
				{
					SetMessage(Resources.License_FailedToUpdate, "alert", 0);
				}
			}
			else
			{
				var issuedLicense = _licenseService.Register(licenseField.Value);

				if (issuedLicense != null)
				{
					Response.Redirect("~/admin/manage/system/default.aspx");
				}
				else
				{
					SetMessage(Resources.License_FailedToCreate, "alert", 0);
				}
			}
		}
	}
}
