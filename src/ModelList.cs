using MelbeMex.Sys.Chassis;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.API;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;

namespace MelbeMex.Transport.CE.Gui
{
    /// <summary>
    /// Registry of data models kept as providers, looked up by id.
    /// </summary>
    public class ModelList : IModelList
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ModelList));

        private string _name = "Models";
        private ProviderCollection _providers;
        private WinCEProcess _winCEProcess;

        public IModel GetModel(string id)
        {
            // An unknown id returns null, so callers must check the result.
            if (_providers.ContainsProvider(id))
            {
                return _providers[id] as IModel;
            }
            else
            {
                return null;
            }
        }

        public WinCEProcess WinCEProcess
        {
            get { return _winCEProcess; }
            set 
            {
                _winCEProcess = value;

                // Setting the process passes it on to every provider already added. This cast
                // throws if any provider is not a BaseModel.
                foreach (BaseModel model in _providers)
                {
                    model.WinCEProcess = value;
                }
            }
        }


        #region IService Members

        public string Name
        {
            get { return _name; }
        }

        public void Initialise(string name, IConfigSection configSection)
        {
            _name = name;
            // _providers is created only here, so every other member needs Initialise to have been
            // called first.
            _providers = new ProviderCollection();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            foreach (IProvider provider in _providers)
            {
                provider.Dispose();
            }
        }

        #endregion

        #region IVersion Members

        public string VersionNumber
        {
            get { return string.Format("{0}.{1}", MajorNumber, MinorNumber); }
        }

        public int MajorNumber
        {
            get { return GetType().Assembly.GetName().Version.Major; }
        }

        public int MinorNumber
        {
            get { return GetType().Assembly.GetName().Version.Minor; }
        }

        public DateTime Date
        {
            get
            {
                // Date is the file creation time of the assembly on disk, not a build stamp.
                string filename = GetType().Assembly.ManifestModule.FullyQualifiedName;
                FileInfo fi = new FileInfo(filename);
                return fi.CreationTime;
            }
        }

        #endregion

        #region IEnumerable Members

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _providers.GetEnumerator();
        }

        #endregion

        public void AddProvider(IProvider provider)
        {
            _providers.Add(provider);
        }
    }
}
