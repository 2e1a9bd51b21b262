/*
 * Reads and writes one property, chosen by name, of an object that an IVariableProvider looks up
 * by the key RefObj, using reflection. The PropertyInfo is found on first access and cached in
 * _propInfo. Setting RefObj or RefObjPropertyName clears that cache, so the next access looks the
 * property up again.
 */
using System;
using System.Reflection;
using MelbeMex.Transport.CE.API;

namespace MelbeMex.Transport.CE.Gui
{
	public class BaseObjPropertyAdapter : NonVisualCell, IVariableConsumer, IDisposable
	{
		private PropertyInfo _propInfo;
		protected string _refObj;
		protected string _refObjPropertyName;
		protected IVariableProvider _variableProvider;

		public BaseObjPropertyAdapter()
		{
		}

		public string RefObj
		{
			get { return _refObj; }
			set 
			{
				_refObj = value;
				_propInfo = null;
			}
		}

		public string RefObjPropertyName
		{
			get { return _refObjPropertyName; }
			set 
			{
				_refObjPropertyName = value;
				_propInfo = null;
			}
		}

		public IVariableProvider Provider
		{
			get { return _variableProvider; }
			set { _variableProvider = value; }
		}

		private object getObject()
		{
			// Without a provider or a key there is nothing to look up, so callers get null and
			// GetPropInfo leaves the cache empty.
			if (_variableProvider == null || _refObj == null)
				return null;

			return _variableProvider[_refObj];
		}

		protected PropertyInfo GetPropInfo()
		{
			if (_propInfo == null)
			{
				object obj = getObject();
				
				if (obj != null)
					_propInfo = obj.GetType().GetProperty(_refObjPropertyName);
			}
			return _propInfo;
		}

		public object ObjectValue
		{
			get
			{
				// If the object or property cannot be resolved, the getter returns an empty string
				// rather than null.
				if (GetPropInfo() == null)
					return string.Empty;

				return _propInfo.GetValue(getObject(), null);
			}
			set
			{
				// The setter does nothing when the property cannot be resolved.
				if (GetPropInfo() != null)
					_propInfo.SetValue(getObject(), value, null);
			}
		}

		#region IDisposable implementation
		public virtual void Dispose()
		{
			_propInfo = null;
			_refObj = null;
			_refObjPropertyName = null;
			_variableProvider = null;
		}
		#endregion
	}
}
