/*
 * Converts a license between an object and an XML element whose child names come from the
 * constants below. Reading turns empty children into null and parses numbers and dates with the
 * invariant culture. Writing always emits every child, empty when unset, in the same culture, so
 * ToXml output can be read back by the XML constructor. Modules are stored as child elements of
 * one container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Xml.Linq;

namespace Sysazo.Core.Model
{
  public class License
  {
    /// <summary>
    /// These element names are shared by the reader and the writer, so renaming one changes the
    /// format in both directions.
    /// </summary>
    private const string _license = "license";
    private const string _key = "key";
    private const string _issuedTo = "issued-to";
    private const string _expires = "expires";
    private const string _sites = "sites";
    private const string _languages = "languages";
    private const string _users = "users";
    private const string _items = "items";
    private const string _modules = "modules";
    private const string _module = "module";
    private const string _signature = "signature";

    public License()
    {
      Modules = new List<string>();
    }

    public License(XElement license)
      : this()
    {
      // Every child must exist, since a missing one makes Element return null and the dereference
      // throws. An element whose content is an empty string is not IsEmpty, so text fields read it
      // as an empty string and numeric fields throw FormatException.
      Key = license.Element(_key).IsEmpty ? null : license.Element(_key).Value;
      IssuedTo = license.Element(_issuedTo).IsEmpty ? null : license.Element(_issuedTo).Value;
      Expires = license.Element(_expires).IsEmpty ? (DateTime?)null : Convert.ToDateTime(license.Element(_expires).Value, CultureInfo.InvariantCulture);
      MaxSites = license.Element(_sites).IsEmpty ? (int?)null : Convert.ToInt32(license.Element(_sites).Value, CultureInfo.InvariantCulture);
      MaxLanguages = license.Element(_languages).IsEmpty ? (int?)null : Convert.ToInt32(license.Element(_languages).Value, CultureInfo.InvariantCulture);
      MaxUsers = license.Element(_users).IsEmpty ? (int?)null : Convert.ToInt32(license.Element(_users).Value, CultureInfo.InvariantCulture);
      MaxContentItems = license.Element(_items).IsEmpty ? (int?)null : Convert.ToInt32(license.Element(_items).Value, CultureInfo.InvariantCulture);
      // Every child of the modules element is taken whatever its name, and empty ones are skipped.
      foreach (var module in license.Element(_modules).Elements())
      {
        if (!module.IsEmpty) Modules.Add(module.Value);
      }
      Signature = license.Element(_signature).IsEmpty ? null : license.Element(_signature).Value;
    }

    public string Key { get; internal set; }

    public string IssuedTo { get; set; }

    public DateTime? Expires { get; set; }

    public int? MaxSites { get; set; }

    public int? MaxLanguages { get; set; }

    public int? MaxUsers { get; set; }

    public int? MaxContentItems { get; set; }

    public IList<string> Modules { get; set; }

    public string Signature { get; internal set; }

    /// <summary>
    /// The match is case-insensitive, so "Forms" matches a stored "forms"; a null argument matches
    /// nothing.
    /// </summary>
    public bool HasModule(string module)
    {
      return Modules.Any(m => m.Equals(module, StringComparison.OrdinalIgnoreCase));
    }

    public XElement ToXml()
    {
      var licenseXml = new XElement(_license);

      var keyXml = new XElement(_key);
      licenseXml.Add(keyXml);
      // The key is uppercased on write only, so a key read back from this output is always
      // uppercase. Empty values set no text, which keeps the element empty so that it reads back
      // as null.
      if (!String.IsNullOrEmpty(Key)) keyXml.Value = Key.ToUpperInvariant();

      var issuedXml = new XElement(_issuedTo);
      licenseXml.Add(issuedXml);
      if (!String.IsNullOrEmpty(IssuedTo)) issuedXml.Value = IssuedTo;

      var expiresXml = new XElement(_expires);
      licenseXml.Add(expiresXml);
      // The nullable is boxed and formatted with the invariant culture, the same culture the
      // constructor parses with.
      if (Expires != null) expiresXml.Value = Convert.ToString(Expires, CultureInfo.InvariantCulture);

      var maxSitesXml = new XElement(_sites);
      licenseXml.Add(maxSitesXml);
      if (MaxSites != null) maxSitesXml.Value = Convert.ToString(MaxSites, CultureInfo.InvariantCulture);

      var maxLanguagesXml = new XElement(_languages);
      licenseXml.Add(maxLanguagesXml);
      if (MaxLanguages != null) maxLanguagesXml.Value = Convert.ToString(MaxLanguages, CultureInfo.InvariantCulture);

      var maxUsersXml = new XElement(_users);
      licenseXml.Add(maxUsersXml);
      if (MaxUsers != null) maxUsersXml.Value = Convert.ToString(MaxUsers, CultureInfo.InvariantCulture);

      var maxPrintsXml = new XElement(_items);
      licenseXml.Add(maxPrintsXml);
      if (MaxContentItems != null) maxPrintsXml.Value = Convert.ToString(MaxContentItems, CultureInfo.InvariantCulture);

      var modulesXml = new XElement(_modules);
      licenseXml.Add(modulesXml);
      foreach (var module in Modules)
      {
        // Null or empty module names are dropped rather than written as empty elements.
        if (!String.IsNullOrEmpty(module)) modulesXml.Add(new XElement(_module, module));
      }

      var signatureXml = new XElement(_signature);
      licenseXml.Add(signatureXml);
      if (!String.IsNullOrEmpty(Signature)) signatureXml.Value = Signature;

      return licenseXml;
    }
  }
}
