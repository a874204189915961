/*
 * Picks, for a UPnP media server, an object that decides whether a container id is acceptable and
 * returns its ContainerInfo. The static constructor builds a registry once for the whole process:
 * a default "*" entry that accepts every id, plus one instance per ContainerValidatorAttribute
 * found on any type in this assembly, keyed by the attribute's ModelString. FromServer looks up
 * the device's ModelName in that registry and falls back to the default. The WMP subclass reads
 * its container list from an XML resource when it is constructed and checks short ids against it.
 */
using System;
using System.Windows.Resources;
using System.Collections.Generic;
using System.Linq;
using UPNPAVTOOLKITlib;
using System.Xml;
using System.Windows;

namespace DMCStack.MediaServer
{
    class ContainerValidator
    {
        /// <summary>
        /// Keyed by exact model name, plus "*" for the default; instances are shared by every
        /// caller of FromServer.
        /// </summary>
        private static readonly Dictionary<string, ContainerValidator> RegisteredValidators;

        static ContainerValidator()
        {
            RegisteredValidators = new Dictionary<string, ContainerValidator>();
            // Two attributes carrying the same ModelString would make Add throw here, and the
            // static constructor would fail.
            RegisteredValidators.Add("*", new ContainerValidator());

            var validators = typeof(ContainerValidator).Assembly.GetTypes();
            foreach (var validator in validators)
            {
                // The true flag also finds attributes inherited from a base class, so a subclass
                // of an attributed validator registers under the same key.
                var attributes = validator.GetCustomAttributes(typeof(ContainerValidatorAttribute), true);
                foreach (ContainerValidatorAttribute attribute in attributes)
                    RegisteredValidators.Add(attribute.ModelString, Activator.CreateInstance(validator) as ContainerValidator);
            }
        }

        public static ContainerValidator FromServer(IUPnPDevice server)
        {
            // The dictionary's default comparer is case-sensitive, so "Windows Media Connect" gets
            // the WMP validator, while "windows media connect" or any unknown name gets the base
            // one that accepts every id.
            return RegisteredValidators.ContainsKey(server.ModelName) ? RegisteredValidators[server.ModelName] : RegisteredValidators["*"];
        }

        public virtual bool IsValid(string id)
        {
            return true;
        }

        /// <summary>
        /// Returns an empty record whose string fields are null and flags false.
        /// </summary>
        public virtual ContainerInfo GetContainer(string id)
        {
            return new ContainerInfo();
        }
    }

    /// <summary>
    /// Each attribute creates its own instance, so this class is constructed twice and loads the
    /// XML twice.
    /// </summary>
    [ContainerValidator(ModelString = "Windows Media Player Sharing")]
    [ContainerValidator(ModelString = "Windows Media Connect")]
    class WmpContainerValidator : ContainerValidator
    {
        /// <summary>
        /// Filled once in the constructor and only read afterwards.
        /// </summary>
        List<ContainerInfo> ValidContainers = new List<ContainerInfo>();
        public WmpContainerValidator()
            : base()
        {
            LoadSettings();
        }

        private void LoadSettings()
        {
            XmlReader reader = null;
            try
            {
                StreamResourceInfo info = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/Containers.xml"));
                // A null XmlResolver stops the reader from fetching external DTDs or entities
                // referenced by the resource.
                reader = new XmlTextReader(info.Stream) { XmlResolver = null };
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            // Any element named Container is taken, at any depth, and every other
                            // element is skipped; its values come from attributes on that element.
                            case "Container":
                                ValidContainers.Add(new ContainerInfo
                                {
                                    ID = GetStringVal(reader, "ID"),
                                    Name = GetStringVal(reader, "Name"),
                                    IsAlbum = GetBoolVal(reader, "IsAlbum"),
                                    IsTop = GetBoolVal(reader, "IsTop"),
                                    SearchKey = GetStringVal(reader, "SearchKey")
                                });
                                break;
                        }
                    }
                }
            }
            finally
            {
                // Closes the reader on failure too; the exception still propagates out of the
                // constructor and so out of the registry setup.
                if (reader != null)
                    reader.Close();
            }
        }

        private bool GetBoolVal(XmlReader reader, string id)
        {
            bool res;
            // TryParse accepts "True" or "false" in any case; a missing attribute or any other
            // text gives false.
            if (Boolean.TryParse(GetStringVal(reader, id), out res))
                return res;
            return false;
        }

        private string GetStringVal(XmlReader reader, string id)
        {
            string id_str = reader.GetAttribute(id);
            // A missing attribute becomes an empty string, so ID is never null and the Equals
            // calls in IsValid and GetContainer never hit a null.
            return id_str == null ? String.Empty : id_str;
        }

        public override bool IsValid(string id)
        {
            // Any id longer than four characters passes without a lookup: "12345" is valid, while
            // "1" must match a listed ID, compared ignoring case.
            if (id.Length > 4)
                return true;
            return ValidContainers.Exists(c => c.ID.Equals(id, StringComparison.OrdinalIgnoreCase));
        }

        public override ContainerInfo GetContainer(string id)
        {
            // SingleOrDefault throws if two entries share an ID ignoring case; an unknown id
            // returns a new empty record rather than null.
            ContainerInfo ci = ValidContainers.SingleOrDefault(c => c.ID.Equals(id, StringComparison.OrdinalIgnoreCase));
            return ci == null ? new ContainerInfo() : ci;
        }
    }

    /// <summary>
    /// AllowMultiple lets one class register under several model names.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Class, AllowMultiple = true)]
    public class ContainerValidatorAttribute : Attribute
    {
        public string ModelString = String.Empty;
        public string ModelSubstring = String.Empty;
    }
}
