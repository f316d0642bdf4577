/*
 * Builds a system extract, which is a deep copy of an AUTOSAR system trimmed to a chosen set of
 * ECUs, and writes it to a file through an AUTOSAR serializer. Transform makes the copy and
 * records which copied element belongs to which original: root prototypes, data mappings and
 * in-system instance refs, the last grouped by their original context composition. It then drops
 * ECU-bound mappings of excluded ECUs from the copy and runs the categorization, data-mapping and
 * SWA/mapping transformation steps, all of which share the fields below. Export only serializes
 * SysExtract, so Transform must run first.
 */
using torneTec.SystemDesk.Components.AutosarSerializer;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.DomainModel.AUTOSAR.GenericStructure.GeneralTemplateClasses;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.DataMapping;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.Fibex.FibexCore;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.SWmapping;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.System;
using torneTec.SystemDesk.DomainModel.EntityFoundation;
using torneTec.SystemDesk.DomainModel.EntityFoundation.Core;
using torneTec.SystemDesk.DomainModel.EntityFoundation.EntityDescriptors;
using torneTec.SystemDesk.Components.SystemExtract.Internal;
using torneTec.SystemDesk.Components.AutosarSerializer.ExportedTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Reflection.Metadata.Ecma335;
using System.Linq.Expressions;
using System.Xml.Linq;
using System.Windows.Markup;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.ECUResourceMapping;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using torneTec.SystemDesk.ComponentFoundation;

namespace torneTec.SystemDesk.Components.SystemExtract
{
    public partial class SystemExtractExporter
    {
        /// <summary>
        /// The system passed to the latest Transform call; it is only read, and removals go to the
        /// copy.
        /// </summary>
        public ISystem Sys { get; private set; }
        /// <summary>
        /// The deep copy built by CreateSysExtract; it stays null until Transform runs, and Export
        /// throws while it is null.
        /// </summary>
        public ISystem SysExtract { get; private set; }

        /// <summary>
        /// Set from exportNotMappedComponents; when true and nothing is marked as not to export,
        /// Transform stops right after categorizing.
        /// </summary>
        bool ExportNotMappedSwcs;

        /// <summary>
        /// Transform reads the counts of the not-to-export sets right after CategorizeMappedSwcs,
        /// so they must be non-null by then.
        /// </summary>
        ISet<IRootSwCompositionPrototype> SwasToExport;
        ISet<IRootSwCompositionPrototype> SwasNotToExport;

        SwaSwcPathSet<ISwComponentPrototype> SwcsToExport;
        SwaSwcPathSet<ISwComponentPrototype> SwcsNotToExport;

        // original → copied SWA resp. SWC prototype
        IDictionary<IRootSwCompositionPrototype, IRootSwCompositionPrototype> ReplacedRootPrototypes;
        // original ref :: swc path → copied SWC prototype ref
        SwaSwcPathDict<ISwComponentPrototype, ISwComponentPrototype> ReplacedSwcPrototypes;

        // original ref :: swc path → copied connector ref
        SwaSwcPathDict<ISwConnector, ISwConnector> ReplacedConnectors;

        // original ref :: swc path → copied port ref
        SwaSwcPathDict<IPortPrototype, IPortPrototype> ReplacedPorts;

        // original ref :: swc path → copied port group ref
        SwaSwcPathDict<IPortGroup, IPortGroup> ReplacedPortGroups;

        // original → copied data mapping
        IDictionary<IDataMapping, IDataMapping> ReplacedDataMappings;

        // context SWA → (original ref → copied ref) of component resp. operation resp. variable in system instance ref
        SwaSet<IComponentInSystemInstanceRef> ComponentSystemInstanceRefs;
        SwaSet<IOperationInSystemInstanceRef> OperationSystemInstanceRefs;
        SwaSet<IVariableDataPrototypeInSystemInstanceRef> VariableSystemInstanceRefs;
        SwaSet<IPortGroupInSystemInstanceRef> PortGroupSystemInstanceRefs;

        // context SWA → assembly SWC path (on the left) → original → copied data mapping
        SwaSwcPathDictSet<IPortPrototype, IDataMapping> DataMappings;

        // port owner path :: SWA :: comp spec :: port path → original → signal names → (target SWC, data mappings)
        SwcPathDictDict<IPortPrototype, IPortPrototype,
                        IDictionary<string, System.Tuple<string, ISet<IDataMapping>>>> ToBeReroutedDataElements;

        // AssemblySwContact end port → assembly SWC f path
        SwcPathSet<IPortPrototype> RemovedAssemblyEnds;

        // a cloned package → set of names, that are already cloned into it → the clone package for this package
        // needed in order to clone elements only once from the original packages 
        IDictionary<IARPackage, ISet<string>> ClonedNames;
        /// <summary>
        /// Both package dictionaries are recreated on every Transform call, so a second run starts
        /// without package clones from the first.
        /// </summary>
        IDictionary<IARPackage, IARPackage> ClonesPackages;
        const string ClonePackageName = "SystemExtract";
       
        /// <summary>
        /// When true, each copied referrable gets "_cloned" appended to its short name, so copies
        /// can be told apart from originals.
        /// </summary>
        public bool DEBUG { set; get; }

        /// <summary>
        /// Runs the two steps in the only order Export accepts.
        /// </summary>
        public void TransformAndExport(ISystem sys, IList<IEcuInstance> ecusToExport, IList<IEcuInstance> ecusNotToExport, bool exportNotMappedComponents, IAutosarSerializer serializer, string filePath, ArSchemas schemaVersion)
        {
            Transform(sys, ecusToExport, ecusNotToExport, exportNotMappedComponents);
            Export(serializer, filePath, schemaVersion);
        }

        public void Export(IAutosarSerializer serializer, string filePath, ArSchemas schemaVersion)
        {
            // Guard for calling Export before any Transform.
            if (null == SysExtract)
                throw new Exception("No system extract found! Create it with Transform() first or use TransformAndExport().");

            var exportSettings = serializer.GetNewExportSettings();
            // Only the extract is added as a root element; the two flags below widen the export
            // beyond it.
            exportSettings.Elements.Add(SysExtract);
            exportSettings.ExportReferencedElements = true;
            exportSettings.ExportImplementations = true;
            exportSettings.FilePath = filePath;
            exportSettings.SchemaVersion = schemaVersion;
            serializer.ExportElements(exportSettings);
        }

        public void Transform(ISystem sys, IList<IEcuInstance> ecusToExport, IList<IEcuInstance> ecusNotToExport, bool exportNotMappedComponents)
        {
            // The whole transformation, including the early return, runs inside this scope and
            // leaves it on any exit.
            using (TempElementMonitorStatic.TempElementCreation())
            {
                Sys = sys;
                ExportNotMappedSwcs = exportNotMappedComponents;
                ClonedNames = new Dictionary<IARPackage, ISet<string>>();
                ClonesPackages = new Dictionary<IARPackage, IARPackage>();

                // The returned protocol maps each original element to its copy; the removal step
                // uses it to find the copies to edit.
                IDictionary origToCopy = CreateSysExtract();
                SysExtract.Category.Set("SYSTEM_EXTRACT");

                // All reference rewrites happen inside this scope, which also closes on the early
                // return below.
                using (Sys.GetProject().DelayTargetResolve())
                {
                    RemoveUnneededRefsFromSysExtract(origToCopy, ecusToExport, ecusNotToExport);
                    CategorizeMappedSwcs(ecusToExport, ecusNotToExport);

                    // Example: with no SWA and no SWC marked as not to export and unmapped SWCs
                    // kept, nothing is rerouted, and the extract is the copy with only the
                    // excluded ECUs' mappings removed.
                    if (SwasNotToExport.Count + SwcsNotToExport.Count == 0 && ExportNotMappedSwcs)
                        return;

                    // Data mappings are collected before TransformSWAs so they still describe the
                    // untouched copied structure.
                    CollectDataMappings();

                    TransformSWAs();
                    TransformMappings();
                }                
            }
        }

        /// <summary>
        /// Creates SysExtract and fills the original-to-copy lookups that the later steps use; the
        /// clone protocol it returns doubles as the origToCopy dictionary.
        /// </summary>
        IDictionary CreateSysExtract()
        {
            // create copy with sys extract root
            ICloneProtocol cloneProtocol = null;
            // The protocol starts as null and is set by the copy call; the next line dereferences
            // it without a check.
            SysExtract = Sys.DeepCopyForSystemExtract(ref cloneProtocol);

            cloneProtocol.ForceUnresolvedORefsToCloneOrOriginal();

            SetUniqueName(SysExtract);

            // map original root prototype → copied root prototype
            ReplacedRootPrototypes = new Dictionary<IRootSwCompositionPrototype, IRootSwCompositionPrototype>();

            // map original data mapping → copied data mapping
            ReplacedDataMappings = new Dictionary<IDataMapping, IDataMapping>();

            // map context SWA —> original ref → copied ref of component/prototype/port/port group in system instance ref
            ComponentSystemInstanceRefs = new SwaSet<IComponentInSystemInstanceRef>();
            OperationSystemInstanceRefs = new SwaSet<IOperationInSystemInstanceRef>();
            VariableSystemInstanceRefs = new SwaSet<IVariableDataPrototypeInSystemInstanceRef>();
            PortGroupSystemInstanceRefs = new SwaSet<IPortGroupInSystemInstanceRef>();

            // One pass over all copied pairs; the type of the original key picks the first
            // matching branch, and pairs of any other type are only affected by the DEBUG
            // renaming.
            foreach (DictionaryEntry pair in cloneProtocol)
            {
                // The key is checked for IReferrable but the value is cast, which relies on a copy
                // having the same kind as its original.
                if (DEBUG && pair.Key is IReferrable)
                    ((IReferrable)pair.Value).ShortName.Set(((IReferrable)pair.Value).ShortName.Value + "_cloned");

                if (pair.Key is IRootSwCompositionPrototype)
                    ReplacedRootPrototypes.Add((IRootSwCompositionPrototype)pair.Key, (IRootSwCompositionPrototype)pair.Value);

                else if (pair.Key is IDataMapping)
                    ReplacedDataMappings.Add((IDataMapping)pair.Key, (IDataMapping)pair.Value);

                else if (pair.Key is IComponentInSystemInstanceRef)
                {
                    // The group key is the original ref's context composition, not the copy's, so
                    // lookups later need original root prototypes; refs with no context
                    // composition are left out of every set.
                    IRootSwCompositionPrototype swa = ((IComponentInSystemInstanceRef)pair.Key).ContextCompositionRef.Value;
                    if (null != swa)
                        ComponentSystemInstanceRefs.SetOrAdd(swa, (IComponentInSystemInstanceRef)pair.Value);
                }
                else if (pair.Key is IOperationInSystemInstanceRef)
                {
                    IRootSwCompositionPrototype swa = ((IOperationInSystemInstanceRef)pair.Key).ContextCompositionRef.Value;
                    if (null != swa)
                        OperationSystemInstanceRefs.SetOrAdd(swa, (IOperationInSystemInstanceRef)pair.Value);
                }
                else if (pair.Key is IVariableDataPrototypeInSystemInstanceRef)
                {
                    IRootSwCompositionPrototype swa = ((IVariableDataPrototypeInSystemInstanceRef)pair.Key).ContextCompositionRef.Value;
                    if (null != swa)
                        VariableSystemInstanceRefs.SetOrAdd(swa, (IVariableDataPrototypeInSystemInstanceRef)pair.Value);
                }
                else if (pair.Key is IPortGroupInSystemInstanceRef)
                {
                    IRootSwCompositionPrototype swa = ((IPortGroupInSystemInstanceRef)pair.Key).ContextCompositionRef.Value;
                    if (null != swa)
                        PortGroupSystemInstanceRefs.SetOrAdd(swa, (IPortGroupInSystemInstanceRef)pair.Value);
                }
            }

            return cloneProtocol;
        }

        // the origToCopy dictionary contains copied elements as pairs of originals, for removars to be internal
        void RemoveUnneededRefsFromSysExtract(IDictionary origToCopy, IList<IEcuInstance> ecusToExport, IList<IEcuInstance> ecusNotToExport)
        {
            RemoveFibexElements(ecusToExport, ecusNotToExport);

            foreach (ISystemMapping origSysMap in Sys.Mappings)
            {
                // SWCs → ECUs
                foreach (ISwcToEcuMapping swToEcuMap in origSysMap.SwMappings.ToArray())
                    if (!WarningHelper.TargetIsMissingOrDeleted(Sys, swToEcuMap, swToEcuMap.EcuInstanceRef)
                        && ecusNotToExport.Contains(swToEcuMap.EcuInstanceRef.Value))
                        ((ISystemMapping)origToCopy[origSysMap]).SwMappings.Remove((ISwcToEcuMapping)origToCopy[swToEcuMap]);

                // ECUResourceMappings
                foreach (IECUMapping ecuResMap in origSysMap.EcuResourceMappings.ToArray())
                    if (!WarningHelper.TargetIsMissingOrDeleted(Sys, ecuResMap, ecuResMap.EcuInstanceRef)
                        && ecusNotToExport.Contains(ecuResMap.EcuInstanceRef.Value))
                        ((ISystemMapping)origToCopy[origSysMap]).EcuResourceMappings.Remove((IECUMapping)origToCopy[ecuResMap]);

                // COTS IBV
                for (int i = 0; i < origSysMap.ResourceEstimations.ToArray().Length; i++)
                    if (!WarningHelper.TargetIsMissingOrDeleted(Sys, origSysMap,
                        origSysMap.ResourceEstimations.GetGuiPropertyName + "[" + i + "].", origSysMap.ResourceEstimations[i].EcuInstanceRef)
                        && ecusNotToExport.Contains(origSysMap.ResourceEstimations[i].EcuInstanceRef.Value))
                        ((ISystemMapping)origToCopy[origSysMap]).ResourceEstimations.Remove((IEcuResourceEstimation)origToCopy[origSysMap.ResourceEstimations[i]]);
            }
        }
    }
}
