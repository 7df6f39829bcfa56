using System;
using System.Linq.Expressions;
using System.Web.Script.Serialization;
using Sysazo.Core.Helpers;
using Sysazo.Core.Services;

namespace Sysazo.Core.Model
{
  /// <summary>
  /// Represents a reference to a Role.
  /// </summary>
  [Serializable]
  public class RoleRef : IRef, IDeepCloneable
  {
    private int? _id;
    /// <summary>
    /// The cached role is not serialized. After deserialization, Value reloads it from ID.
    /// </summary>
    [NonSerialized]
    private Role _value;

    /// <summary>
    /// Gets or sets the ID of the Role.
    /// </summary>
    public int? ID
    {
      get { return _id; }
      set
      {
        // Assigning the same ID keeps the cached role; only a change clears it.
        if (_id != value)
        {
          _id = value;
          _value = null; // reset referenced role
        }
      }
    }

    /// <summary>
    /// Gets the Role.
    /// </summary>
    [ScriptIgnore]
    public Role Value
    {
      get
      {
        // Loaded lazily and cached. If GetRole returns null, the lookup repeats on every access.
        if (_value == null && ID != null)
        {
          _value = ServiceLocator.Get<UserService>().GetRole((int)ID);
        }
        return _value;
      }
    }

    /// <summary>
    /// Gets or sets the value of the reference stored in the database.
    /// </summary>
    /// <value>The value stored in the datastore.</value>
    public string Key
    {
      get { return PersistanceHelper.ConvertToString(ID); }
      set { ID = PersistanceHelper.ConvertFromString<int?>(value); }
    }

		object IRef.Value
		{
			get { return Value; }
		}

    public override bool Equals(object obj)
    {
      if (obj == null || !(obj is RoleRef)) { return false; }

      RoleRef r = (RoleRef)obj;
      // Equality compares the stored Key strings, so two references with null IDs are equal.
      // GetHashCode returns 0 for both of them.
      return Key == r.Key;
    }

    public override int GetHashCode()
    {
      return ID == null ? 0 : (int)ID;
    }

    /// <summary>
    /// Gets a deep copy of the <see cref="RoleRef"/>. The referenced Value is not cloned.
    /// </summary>
    public object DeepClone()
    {
      // The clone keeps the ID but clears the cache, so it loads its own role instance.
      RoleRef clone = (RoleRef)MemberwiseClone();
      clone._value = null; // reset referenced role
      return clone;
    }
  }
}
