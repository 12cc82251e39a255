/*
 * Holds an order as a list of name/value properties plus its recorded activations. OrderID,
 * ProductName and Quantity look up Properties by name on every access.
 */
using System;

namespace SoftwareActivation
{
  [Serializable]
  public class OrderHolder
  {

    public string OrderID
    {
      get
      {
        return GetPropertyValue("ORDER_ID");
      }
    }

    public string ProductName
    {
      get
      {
        return GetPropertyValue("PRODUCT_NAME");
      }
    }

    public int Quantity
    {
      get
      {
        // Int32.Parse throws if the QUANTITY value is not an integer.
        return Int32.Parse(GetPropertyValue("QUANTITY"));
      }
    }

    public OrderProperty[] Properties { get; set; }

    /// <summary>
    /// Returns the first property whose name matches exactly, case-sensitive, and throws
    /// ApplicationException when none does. Properties has no default, so calling this before it is
    /// set fails.
    /// </summary>
    public string GetPropertyValue(string name)
    {
      foreach (var prop in Properties)
      {
        if (prop.Name == name)
        {
          return prop.Value;
        }
      }
      throw new ApplicationException("Can't find property " + name);
    }

    public Activation[] Activations { get; set; }

    public OrderHolder()
    {
      Activations = new Activation[0];
    }
  }

  [Serializable]
  public class Activation
  {
    public long MachineID { get; set; }
    public string MachineName { get; set; }
    public string ActivationCode { get; set; }
    public DateTime Date { get; set; }
    public string IP { get; set; }
  }

  [Serializable]
  public class OrderProperty
  {
    public string Name { get; set; }
    public string Value { get; set; }
  }
}
