// Stand-in for the SystemDesk host: the AUTOSAR XML serializer (schemas, export of elements, import of a file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using torneTec.SystemDesk.ComponentFoundation;
using torneTec.SystemDesk.DomainModel.AUTOSAR;
using torneTec.SystemDesk.DomainModel.AUTOSAR.GenericStructure.GeneralTemplateClasses;
using torneTec.SystemDesk.DomainModel.EntityFoundation;
using torneTec.SystemDesk.DomainModel.EntityFoundation.Core;
using torneTec.SystemDesk.DomainModel.EntityFoundation.EntityDescriptors;

namespace torneTec.SystemDesk.Components.AutosarSerializer.ExportedTypes
{
    public enum ArSchemas { AUTOSAR_3_2_2, AUTOSAR_4_0_3, AUTOSAR_4_3_0, AUTOSAR_4_4_0 }

    public class ExportSettings
    {
        public IList<IBaseElement> Elements { get; } = new List<IBaseElement>();
        public bool ExportReferencedElements { get; set; }
        public bool ExportImplementations { get; set; }
        public string FilePath { get; set; }
        public ArSchemas SchemaVersion { get; set; }
    }

    public interface IAutosarSerializer
    {
        IList<ArSchemas> GetSupportedExportSchemas();
        string GetSchemaName(ArSchemas schema);
        ArSchemas ParseSchemaString(string name);
        ExportSettings GetNewExportSettings();
        void ExportElements(ExportSettings settings);
        Project Import(string filePath);
    }

    public static class AutosarSerializerComponentAccess
    {
        public static IAutosarSerializer AutosarSerializer => ServiceProvider.TryGetService<IAutosarSerializer>();
    }

    /// <summary>Writes and reads the model as XML: an element's tag is its class name, a property's tag its name, in upper kebab case.</summary>
    public class AutosarSerializer : IAutosarSerializer
    {
        static readonly Dictionary<string, Type> ClassesByTag = typeof(Entity).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(Entity)) && !t.IsAbstract).ToDictionary(Entity.TagOf);

        public IList<ArSchemas> GetSupportedExportSchemas() => new[] { ArSchemas.AUTOSAR_4_4_0, ArSchemas.AUTOSAR_4_3_0, ArSchemas.AUTOSAR_4_0_3 };

        public string GetSchemaName(ArSchemas schema) => "AUTOSAR " + schema.ToString().Substring("AUTOSAR_".Length).Replace('_', '.');

        public ArSchemas ParseSchemaString(string name) =>
            Enum.GetValues<ArSchemas>().First(schema => GetSchemaName(schema) == name);

        public ExportSettings GetNewExportSettings() => new ExportSettings();

        public void ExportElements(ExportSettings settings)
        {
            var toExport = new List<Entity>();
            var pending = new Queue<Entity>(settings.Elements.Cast<Entity>());
            while (pending.Count > 0)
            {
                var element = TopLevelElement(pending.Dequeue());
                if (element == null || element.IsDeleted || toExport.Contains(element))
                    continue;
                toExport.Add(element);
                if (settings.ExportReferencedElements)
                    foreach (var reference in element.SelfAndDescendants().SelectMany(e => e.Descriptors()).SelectMany(d => d.References))
                        if (reference.Target != null)
                            pending.Enqueue(reference.Target);
            }

            var root = (Entity)((Entity)settings.Elements.First()).RootAutosar;
            // The root gets no XML namespace, unlike the serializer this stub stands in for.
            // AUTOSAR XML files carry the AUTOSAR schema namespace on this element, so the file
            // written here does not validate against that schema.
            var xml = new XElement("AUTOSAR", new XAttribute("SCHEMA", GetSchemaName(settings.SchemaVersion)),
                WritePackages(((AUTOSAR)root).ArPackages, toExport));
            new XDocument(xml).Save(settings.FilePath);
        }

        /// <summary>The element directly in a package that holds the given element.</summary>
        static Entity TopLevelElement(Entity element)
        {
            while (element != null && !(element.Owner is IARPackage && element is IPackageableElement))
                element = (Entity)element.Owner;
            return element;
        }

        static XElement WritePackages(IEnumerable<IARPackage> packages, List<Entity> toExport)
        {
            var written = packages.Cast<Entity>()
                .Where(package => package.SelfAndDescendants().Any(toExport.Contains))
                .Select(package => new XElement("AR-PACKAGE",
                    new XElement("SHORT-NAME", ((IARPackage)package).ShortName.Value),
                    new XElement("ELEMENTS", ((IARPackage)package).Elements.Cast<Entity>().Where(toExport.Contains).Select(Write)),
                    WritePackages(((IARPackage)package).ArPackages, toExport)))
                .ToList();
            return written.Count == 0 ? null : new XElement("AR-PACKAGES", written);
        }

        static XElement Write(Entity element)
        {
            var xml = new XElement(Entity.TagOf(element.GetType()));
            foreach (var descriptor in element.Descriptors())
            {
                var tag = Entity.TagOf(descriptor.Name);
                if (descriptor is ValueDescriptor<string> value)
                {
                    if (value.Value != null)
                        xml.Add(new XElement(tag, value.Value));
                }
                else if (descriptor is IARPropertyDescriptor || descriptor is IARListDescriptor)
                {
                    foreach (var reference in descriptor.References.Where(r => r.Target != null || r.Path != null))
                        xml.Add(new XElement(tag,
                            new XAttribute("DEST", reference.Target != null ? Entity.TagOf(reference.Target.GetType()) : reference.Dest ?? ""),
                            reference.Target?.AUTOSARPathName ?? reference.Path));
                }
                else if (descriptor.Children.Any())
                    xml.Add(new XElement(tag, descriptor.Children.Select(Write)));
            }
            return xml;
        }

        /// <summary>Loads a file into a new project; references are resolved by path once everything is read.</summary>
        public Project Import(string filePath)
        {
            var references = new List<Reference>();
            var root = Read(XDocument.Load(filePath).Root, references);
            var byPath = new Dictionary<string, Entity>();
            foreach (var element in root.SelfAndDescendants().OfType<IReferrable>())
                byPath[element.AUTOSARPathName] = (Entity)element;
            foreach (var reference in references)
                if (byPath.TryGetValue(reference.Path, out var target))
                    reference.Set(target);
            return new Project(Path.GetFileNameWithoutExtension(filePath), root);
        }

        static Entity Read(XElement xml, List<Reference> references)
        {
            if (!ClassesByTag.TryGetValue(xml.Name.LocalName, out var type))
                throw new InvalidDataException($"Unknown element <{xml.Name.LocalName}>");
            var element = (Entity)Activator.CreateInstance(type);
            var descriptors = element.Descriptors().ToDictionary(d => Entity.TagOf(d.Name));
            foreach (var child in xml.Elements())
            {
                if (!descriptors.TryGetValue(child.Name.LocalName, out var descriptor))
                    throw new InvalidDataException($"<{xml.Name.LocalName}> has no <{child.Name.LocalName}>");
                if (descriptor is ValueDescriptor<string> value)
                    value.Set(child.Value);
                else if (descriptor is IARPropertyDescriptor || descriptor is IARListDescriptor)
                {
                    var reference = new Reference { Path = child.Value.Trim(), Dest = (string)child.Attribute("DEST") };
                    descriptor.AddReference(reference);
                    references.Add(reference);
                }
                else
                    foreach (var grandChild in child.Elements())
                        descriptor.AddEntity(Read(grandChild, references));
            }
            return element;
        }
    }
}
