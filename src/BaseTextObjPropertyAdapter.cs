/*
 * Exposes the adapter's reflected property as text. Reading calls ToString on the value. Writing
 * converts the string to the property's own type with Convert.ChangeType before assigning it.
 */
using System;
using System.Reflection;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Adapter for textBox objects &amp; Objects properties
	/// </summary>
	public class BaseTextObjPropertyAdapter : BaseObjPropertyAdapter
	{
		
		public BaseTextObjPropertyAdapter()
		{
		}

		public string TextValue
		{
			get
			{
				object obj = ObjectValue;
				if (obj == null)
					return null;
				return obj.ToString();
			}
			set
			{
				PropertyInfo pi = this.GetPropInfo();
				if (pi != null)
					ObjectValue = Convert.ChangeType(value, pi.PropertyType, null);
			}
		}
	}
}
