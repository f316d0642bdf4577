/*
 * Reduces the system's root software compositions to the component prototypes chosen for export,
 * and indexes the system's data mappings by composition path. CollectDataMappings files each data
 * mapping under its context composition, component path and port, skipping entries with unset,
 * missing or deleted references. TransformSWAs hands each root composition to the recursive
 * TransformComposition. TransformComposition decides for each prototype whether it stays, clones
 * any composition that loses or retypes children, and records removals by path for
 * RerouteConnections. The Replaced* dictionaries map original elements to their extract
 * counterparts, with null marking an element that was removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.SystemDesk.Components.SystemExtract.Internal;
using torneTec.SystemDesk.DomainModel.AUTOSAR.GenericStructure.GeneralTemplateClasses;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition.SwComponentPrototypeSubtypes;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Datatype;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.DataMapping;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.SystemSignal;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.VariableDataPrototypeInSystemInstanceRefSubtypes;
using torneTec.SystemDesk.DomainModel.EntityFoundation.EntityDescriptors;

namespace torneTec.SystemDesk.Components.SystemExtract {
    public partial class SystemExtractExporter
    {
        private void CollectDataMappings() {
            DataMappings = new SwaSwcPathDictSet<IPortPrototype, IDataMapping>();
            foreach (var sysMap in Sys.Mappings.ToArray()) {
                // The counter advances for every mapping, including skipped ones, so the index in
                // the warning prefix is the mapping's position in the list; for example, the third
                // entry gets the prefix "[2].".
                var mapCounter = 0;
                foreach (var dataMap in sysMap.DataMappings.ToArray()) {
                    var refPrefix = sysMap.DataMappings.GetGuiPropertyName + '[' +
                                    mapCounter++ + "].";

                    var dataElementRefDescriptor = dataMap.GetDataElementRefDescriptor();

                    if (dataElementRefDescriptor == null ||
                        WarningHelper.TargetIsUnsetOrDeleted(Sys, sysMap, refPrefix, dataElementRefDescriptor))
                        continue;

                    var dataElementRef = dataElementRefDescriptor.Value;

                    // The later checks report against the nested instance reference, so their
                    // warnings name the path below the mapping entry.
                    refPrefix += "DataElementIref.";

                    // A mapping is only indexed when its composition, every context component, its
                    // port and its target data prototype all resolve; otherwise the helpers warn
                    // and the mapping is dropped.
                    if (
                        !WarningHelper.TargetIsMissingOrDeleted(Sys, sysMap, refPrefix,
                            dataElementRef.ContextCompositionRef) &&
                        !WarningHelper.TargetsAreMissingOrDeleted(Sys, sysMap, refPrefix,
                            dataElementRef.ContextComponentRef) &&
                        !WarningHelper.TargetIsMissingOrDeleted(Sys, sysMap, refPrefix,
                            dataElementRef.ContextPortRef) &&
                        !WarningHelper.TargetIsMissingOrDeleted(Sys, sysMap, refPrefix,
                            dataElementRef.TargetDataPrototypeRef))
                        DataMappings.Add(
                            dataElementRef.ContextCompositionRef.Value,
                            dataElementRef.ContextComponentRef.ToList(),
                            dataElementRef.ContextPortRef.ValueAs<IPortPrototype>(), dataMap);
                }
            }
        }

        private void TransformSWAs() {
            // Shared path stack for the recursion; TransformComposition pushes a prototype before
            // descending and pops it afterwards, so at the root level it is always empty.
            var path = new List<ISwComponentPrototype>();
            ReplacedSwcPrototypes =
                new SwaSwcPathDict<ISwComponentPrototype, ISwComponentPrototype>();
            ReplacedConnectors =
                new SwaSwcPathDict<ISwConnector, ISwConnector>();
            ReplacedPorts =
                new SwaSwcPathDict<IPortPrototype, IPortPrototype>();
            ReplacedPortGroups =
                new SwaSwcPathDict<IPortGroup, IPortGroup>();


            // Removed roots are collected here and taken out of the extract only after every root
            // has been transformed.
            var removedSwas = new List<IRootSwCompositionPrototype>();

            foreach (var swa in Sys.RootSoftwareCompositions.ToArray()) {
                // A root whose composition type is missing is left untouched rather than removed.
                if (WarningHelper.TargetIsMissingOrDeleted(Sys, swa, swa.SoftwareCompositionTref))
                    continue;

                var rootSwcType = swa.SoftwareCompositionTref
                    .Value;

                // Tri-state export flag: an explicit include wins over an explicit exclude, and
                // null means the decision is inherited down to the leaf components.
                var exportType = SwasToExport.Contains(swa) ? true :
                    SwasNotToExport.Contains(swa) ? false :
                    (bool?)null;

                var removedSwcsPath =
                    new SortedSwcPathList<ISwComponentPrototype>();

                var transformedSwcType = TransformComposition(swa, rootSwcType, exportType, path,
                    removedSwcsPath);

                if (transformedSwcType == null) {
                    removedSwas.Add(swa);
                    continue;
                }

                // An unchanged type means nothing was removed or retyped beneath this root, so no
                // retargeting or rerouting is needed.
                if (transformedSwcType == rootSwcType)
                    continue;


                // Points the root's counterpart in the extract at the reduced composition, then
                // reroutes connections using the removed paths.
                ReplacedRootPrototypes[swa].SoftwareCompositionTref.Set(transformedSwcType);
                RerouteConnections(swa, removedSwcsPath);
            }

            foreach (var removedSwa in removedSwas) {
                var swaToRemove = ReplacedRootPrototypes[removedSwa];
                SysExtract.RootSoftwareCompositions.Remove(swaToRemove);
                ReplacedRootPrototypes[removedSwa] = null;
            }
        }

        /// <summary>
        /// Returns the original type when nothing beneath changes, a reduced clone when some
        /// children survive, or null when every child is removed, which tells the caller to drop
        /// this prototype in turn.
        /// </summary>
        private ICompositionSwComponentType TransformComposition(
            IRootSwCompositionPrototype swa,
            ICompositionSwComponentType swcType, bool? exportType,
            IList<ISwComponentPrototype> path,
            SortedSwcPathList<ISwComponentPrototype> removedSwcs) {
            var removedSwcsLocal = new List<ISwComponentPrototype>();
            var transformedSwcTypes = new Dictionary<ISwComponentPrototype, ISwComponentType>();

            foreach (var swc in swcType.Components.ToArray()) {
                // A child whose type is missing is kept as is; it is neither removed nor retyped,
                // so it still counts as a surviving child below.
                if (WarningHelper.TargetIsMissingOrDeleted(Sys, swc,
                        swc.TypeTref))
                    continue;

                var childSwcType = swc.TypeTref.Value;

                // The explicit include and exclude sets are checked against the full path, so the
                // same prototype can be chosen differently in different parent contexts; otherwise
                // the parent's decision is inherited.
                var childExportType = SwcsToExport.Contains(swa, path, swc) ? true :
                    SwcsNotToExport.Contains(swa, path, swc) ? false :
                    exportType;

                ISwComponentType transformedSwcType;

                // Only compositions that have children are reduced recursively; atomic types and
                // empty compositions are treated as leaves.
                if (childSwcType is ICompositionSwComponentType childCompositionType &&
                    childCompositionType.Components.Count > 0) {
                    path.Add(swc);
                    transformedSwcType =
                        TransformComposition(swa, childCompositionType, childExportType, path, removedSwcs);
                    path.RemoveAt(path.Count - 1);
                }
                else
                    transformedSwcType = (childExportType ?? ExportNotMappedSwcs)
                        ? (ISwComponentType)childSwcType
                        : null;

                if (transformedSwcType == null) {
                    removedSwcsLocal.Add(swc);
                    continue;
                }

                if (transformedSwcType != childSwcType)
                    transformedSwcTypes.Add(swc, transformedSwcType);
            }

            if (removedSwcsLocal.Count == 0 && transformedSwcTypes.Count == 0)
                return swcType;

            // For example, with three children and one removed, a clone keeps two; with all three
            // removed, the branch is skipped and null is returned.
            if (removedSwcsLocal.Count < swcType.Components.Count) {
                var transformedSwcType = CloneComposition(swa, path, swcType);

                foreach (var removedSwc in removedSwcsLocal) {
                    // The removed child is looked up through ReplacedSwcPrototypes to find its
                    // copy in the clone, and its entry is then set to null to mark the removal.
                    var transformedSwc =
                        ReplacedSwcPrototypes.Get(swa, path, removedSwc);
                    transformedSwcType.Components.Remove(transformedSwc);
                    ReplacedSwcPrototypes.Set(swa, path, removedSwc, null);
                }


                // Dropping the removed children can leave connectors in the clone that refer to
                // deleted elements, so those connectors are removed before retyping.
                RemoveConnectorsToRemovedSwc(transformedSwcType);

                foreach (var changedKv in transformedSwcTypes) {
                    var transformedSwc =
                        ReplacedSwcPrototypes.Get(swa, path,
                            changedKv.Key);
                    // Surviving children whose subtree was reduced are pointed at the reduced
                    // composition type.
                    transformedSwc.TypeTref.Set((ITypeTref)changedKv.Value);
                }


                if (removedSwcsLocal.Count > 0)
                    removedSwcs.Add(path, removedSwcsLocal);

                return transformedSwcType;
            }

            // Every child was removed, so all of them are recorded and the caller removes this
            // prototype.
            removedSwcs.Add(path, removedSwcsLocal);

            return null;
        }

        private void RemoveConnectorsToRemovedSwc(ICompositionSwComponentType composition) {
            // Iterates over a snapshot because connectors are removed from the collection inside
            // the loop.
            foreach (var connector in composition.Connectors.ToArray()) {
                if (!IsReferencingADeletedElement(connector))
                    continue;

                composition.Connectors.Remove(connector);
            }
        }

        /// <summary>
        /// Returns true if the connector is itself deleted, or if any port, context component or
        /// target port it refers to is deleted; null references are ignored, and connector kinds
        /// not listed here count as intact.
        /// </summary>
        private bool IsReferencingADeletedElement(ISwConnector connector) {
            if (connector.IsDeleted)
                return true;
            var assemblyConnector = connector as IAssemblySwConnector;
            if (assemblyConnector != null) {
                // The provider and requester instance references are checked alike; a null one is
                // filtered out.
                foreach (var portRef in new IPortInCompositionTypeInstanceRef[]
                             { assemblyConnector.ProviderIref.Value, assemblyConnector.RequesterIref.Value }.Where(
                                 portRef =>
                                     portRef != null)
                        ) {
                    var contextComponent = portRef.GetContextComponentDescriptor().Value;
                    if (portRef.IsDeleted ||
                        (contextComponent != null && contextComponent.IsDeleted))
                        return true;
                    // The target port is only checked when the descriptor resolves to a port
                    // prototype.
                    if (portRef.GetTargetPortDescriptor().GetValue is IPortPrototype targetPort && targetPort.IsDeleted)
                        return true;
                }
            }
            else if (connector is IDelegationSwConnector delegationConnector) {
                var innerPortRef = delegationConnector.InnerPortIref.Value;

                if (innerPortRef != null) {
                    var contextComponent = innerPortRef.GetContextComponentDescriptor().Value;
                    if (innerPortRef.IsDeleted ||
                        (contextComponent != null && contextComponent.IsDeleted))
                        return true;


                    if (innerPortRef.GetTargetPortDescriptor().GetValue is IPortPrototype targetPort &&
                        targetPort.IsDeleted)
                        return true;
                }

                if (delegationConnector.OuterPortRef.Value != null &&
                    delegationConnector.OuterPortRef.Value.IsDeleted)
                    return true;
            }
            else if (connector is IPassThroughSwConnector passThroughConnector) {
                // A pass-through connector counts as broken if either its provided or its required
                // outer port is deleted.
                return passThroughConnector.ProvidedOuterPortRef.Value != null &&
                       passThroughConnector.ProvidedOuterPortRef.Value.IsDeleted ||
                       passThroughConnector.RequiredOuterPortRef.Value != null &&
                       passThroughConnector.RequiredOuterPortRef.Value.IsDeleted;
            }

            return false;
        }
    }
}
