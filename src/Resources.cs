using System;
using System.IO;
using System.Reflection;

namespace MelbeMex.Transport.CE.Gui
{
    /// <summary>
    /// Provides access to resources embedded in the assembly. This includes; images, sounds etc...
    /// </summary>
    public sealed class Resources
    {
        /// <summary>
        /// Only ImagesKeys, ImagesOther and Sounds map to a prefix. File gives no location, so
        /// GetResourceStream returns null for it.
        /// </summary>
        public enum ResourceType
        {
            File,
            ImagesKeys,
            ImagesOther,
            Sounds
        }

        private const string PATH_RESOURCES = ".Resources.";
        private const string PATH_RESOURCES_IMAGES = ".Resources.Images.";
        private const string PATH_RESOURCES_IMAGES_KEYS = ".Resources.Images.Keys.";
        private const string PATH_RESOURCES_IMAGES_OTHER = ".Resources.Images.Other.";
        private const string PATH_RESOURCES_SOUNDS = ".Resources.Sounds.";

        private static Assembly _assembly = null;
        
        private static string _applicationPath = "";
        private static string _pathResourceSounds = "";
        private static string _pathResourceImagesKeys = "";
        private static string _pathResourceImagesOther = "";

        private static string _baseResourcePath = null;
        
        static Resources()
        {
            _assembly = Assembly.GetExecutingAssembly();
            
            string assemblyName = _assembly.GetName().Name;
            string assemblyPath = _assembly.GetName().CodeBase;

            if (assemblyPath.StartsWith("file:///"))
            {
                assemblyPath = assemblyPath.Remove(0, 8);
            }

            _applicationPath = Path.GetDirectoryName(assemblyPath);
            // Embedded resource names are the assembly name followed by the folder path with dots,
            // then the file name.
            _pathResourceImagesKeys = assemblyName + PATH_RESOURCES_IMAGES_KEYS;
            _pathResourceImagesOther = assemblyName + PATH_RESOURCES_IMAGES_OTHER;
            _pathResourceSounds = assemblyName + PATH_RESOURCES_SOUNDS;
            _baseResourcePath = assemblyName + PATH_RESOURCES;
        }

        /// <summary>
        /// Load the embedded Resource directly from its resource path
        /// </summary>
        public static Stream GetResource(string resourcePath)
        {
            return _assembly.GetManifestResourceStream(_baseResourcePath + resourcePath);
        }

        public static Stream GetResourceStream(ResourceType resourceType, string fileName)
        {
            string location = "";
            try
            {
                switch(resourceType)
                {
                    case ResourceType.ImagesKeys:
                        location = _pathResourceImagesKeys;
                        break;
                    case ResourceType.ImagesOther:
                        location = _pathResourceImagesOther;
                        break;
                    case ResourceType.Sounds:
                        location = _pathResourceSounds;
                        break;
                }
                if(location.Length == 0) {return null;}

                // A missing resource, or any exception, gives null rather than throwing.
                return _assembly.GetManifestResourceStream(location + fileName);
            }
            catch
            {
                return null;
            }
        }

        public static string GetLocalFilePath(string fileName)
        {
            if(fileName == null) { return null; }

            // Relative names are resolved against the application folder. Rooted paths are
            // returned unchanged.
            if (!Path.IsPathRooted(fileName))
            {
                fileName = Path.Combine(_applicationPath, fileName);
            }
         
            return fileName;
        }

        public static string GetNumberButtonStr(int iIndex)
        {
            string sRet = "";
            try
            {
                // Indices 0 to 9 give the digit, 10 gives "*" and 11 gives "#". Anything above 11
                // gives an empty string, and a negative index gives its own number as text.
                if(iIndex > 11) { return sRet; }

                if(iIndex <= 9)
                {
				    sRet = iIndex.ToString();
                }
                else if(iIndex == 10)
                {
                    sRet = "*";
                }
                else if(iIndex == 11)
                {
                    sRet = "#";
                }


                return sRet;
            }
            catch
            {
                return sRet;
            }
        }
    }
}
