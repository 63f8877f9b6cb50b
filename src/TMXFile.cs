/*
 * Base class for TMX document readers. The constructor stores the path, opens a manifest, reads
 * the root's name and uuid, calls the LoadInfo hook and disposes the manifest. Subclasses
 * implement Read, which reopens the manifest through OpenManifest.
 */
using Brimeto.Ag.FarmModel.Extensions;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Brimeto.Ag.FarmModel.TMX
{
    internal abstract class TMXFile : IFile
    {
        #region Private Members

        /// <summary>
        /// A single static wrapper is shared by every instance of every subclass.
        /// </summary>
        protected static readonly IXMLWrapper _xml = new XMLWrapper();

        #endregion Private Members

        #region Constructors

        protected TMXFile(string fileName)
        {
            FileName = fileName;
            Properties = new Dictionary<string, object>();
            IsSelected = true;

            using (TMXManifest manifest = OpenManifest())
            {
                XElement fileElement = manifest.DocumentRoot;
                Name = _xml.GetValue(fileElement, "name");
                UUID = fileElement.Attribute("uuid")?.Value;
                // This call happens inside the base constructor, before a subclass constructor
                // body runs; subclass field initializers have already run.
                LoadInfo(manifest);
            }
        }

        #endregion Constructors

        #region Public Properties

        public string Name { get; }
        public bool IsSelected { get; set; }
        public IDictionary<string, object> Properties { get; }

        #endregion Public Properties

        #region Protected Members

        protected string FileName { get; }

        #endregion Protected Members

        #region Public Methods

        public abstract void Read(Summary summary);

        #endregion Public Methods

        internal string UUID { get; }

        protected virtual void LoadInfo(TMXManifest manifest)
        {
        }

        protected TMXManifest OpenManifest() => new TMXManifest(FileName);
    }
}
