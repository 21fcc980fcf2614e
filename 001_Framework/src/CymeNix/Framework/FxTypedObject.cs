/*
 * Holds one value together with the property metadata that describes it. It raises ValueChanged or
 * PropertyInfoChanged when either one is replaced, and disposes a replaced value that implements
 * IDisposable.
 */
using System;

namespace CymeNix.Framework
{
  using CymeNix.Framework.Reflection;

  [FxClass(UIClass=true)]
  public class FxTypedObject
  {
    private object _value;
    public event EventHandler ValueChanged;

    /// <summary>
    /// Both fields are stored before any event is raised, with PropertyInfoChanged before
    /// ValueChanged, so every handler already sees the new pair. The parameter shares the field's
    /// name, so this._value means the field.
    /// </summary>
    public void SetPropertyInfoAndValue(FxClientClassPropertyInfo propertyInfo, object _value)
    {
      bool valueChanged = false;
      // != on object compares references, so a boxed 5 replacing another boxed 5 still counts as a
      // change: the old box is checked for IDisposable and ValueChanged fires.
      if (this._value != _value)
      {
        IDisposable oldValue1 = this._value as IDisposable;
        if (oldValue1 != null)
          oldValue1.Dispose();
        this._value = _value;
        valueChanged = true;
      }

      bool propertyInfoChanged = false;
      if (!object.ReferenceEquals(this.propertyInfo, propertyInfo))
      {
        this.propertyInfo = propertyInfo;
        propertyInfoChanged = true;
      }

      if (propertyInfoChanged && this.PropertyInfoChanged != null)
        this.PropertyInfoChanged(this, EventArgs.Empty);

      if (valueChanged && this.ValueChanged != null)
        this.ValueChanged(this, EventArgs.Empty);
    }

    public object Value
    {
      get { return this._value; }
      set
      {
        // Uses the same reference test and disposal as SetPropertyInfoAndValue, and the event
        // fires right after the store.
        if (this._value != value)
        {
          IDisposable oldValue1 = this._value as IDisposable;
          if (oldValue1 != null)
            oldValue1.Dispose();
          this._value = value;
          if (this.ValueChanged != null)
            this.ValueChanged(this, EventArgs.Empty);
        }
      }
    }

    private FxClientClassPropertyInfo propertyInfo;

    public FxClientClassPropertyInfo PropertyInfo
    {
      get { return this.propertyInfo; }
      set
      {
        if (!object.ReferenceEquals(this.propertyInfo, value))
        {
          this.propertyInfo = value;
          if (this.PropertyInfoChanged != null)
            this.PropertyInfoChanged(this, EventArgs.Empty);
        }
      }
    }
    public event EventHandler PropertyInfoChanged;
  }
}
