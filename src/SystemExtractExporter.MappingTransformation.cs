/*
 * Rewrites a system extract's instance references so they point at elements of their target root
 * compositions, then removes mapping entries left with no live reference. TransformMappings drives
 * both passes: for each composition key in four reference dictionaries it calls the matching
 * per-kind transform. Each transform looks up replacements in the ReplacedSwcPrototypes,
 * ReplacedPorts or ReplacedPortGroups tables, keyed by composition and source component path. It
 * deletes the reference when its context is gone or a lookup yields a null or deleted element. The
 * pruning pass runs only after all transforms, because its checks read IsDeleted on references the
 * first pass may have deleted.
 */
using torneTec.SystemDesk.DomainModel.AUTOSAR.GenericStructure.GeneralTemplateClasses;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.DataMapping;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.SignalPaths;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.SWmapping;
using torneTec.SystemDesk.DomainModel.EntityFoundation.Core;
using torneTec.SystemDesk.DomainModel.EntityFoundation.EntityDescriptors;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.SystemDesk.Components.SystemExtract
{
    public partial class SystemExtractExporter
    {
        #region Methods

        /// <summary>
        /// Transforms all references to AUTOSAR as seen by the source SWA to references to AUTOSAR as seen by the target SWA.
        /// Mappings that cannot be transformed this way are removed.
        /// </summary>
        private void TransformMappings()
        {
            // Each entry pairs a target root composition (the key) with the references to
            // transform against it; the four loops cover component, operation, variable and port
            // group references in turn.
            foreach (var swaToInstRefs in ComponentSystemInstanceRefs)
            {
                foreach (IComponentInSystemInstanceRef instRef in swaToInstRefs.Value)
                {
                    TransformComponentSystemInstanceRef(swaToInstRefs.Key, instRef);
                }
            }
            foreach (var swaToInstRefs in OperationSystemInstanceRefs)
            {
                foreach (IOperationInSystemInstanceRef instRef in swaToInstRefs.Value)
                {
                    TransformOperationSystemInstanceRef(swaToInstRefs.Key, instRef);
                }
            }
            foreach (var swaToInstRefs in VariableSystemInstanceRefs)
            {
                foreach (IVariableDataPrototypeInSystemInstanceRef instRef in swaToInstRefs.Value)
                {
                    TransformVariableSystemInstanceRef(swaToInstRefs.Key, instRef);
                }
            }
            foreach (var swaToInstRefs in PortGroupSystemInstanceRefs)
            {
                foreach (IPortGroupInSystemInstanceRef instRef in swaToInstRefs.Value)
                {
                    TransformPortGroupSystemInstanceRef(swaToInstRefs.Key, instRef);
                }
            }
            // Pruning starts only after every reference above has been transformed or deleted.
            // Each collection is copied with ToList so that Remove can run while iterating over
            // the copy.
            foreach (ISystemMapping systemMapping in SysExtract.Mappings)
            {
                // Data Mappings

                foreach (IDataMapping dataMapping in systemMapping.DataMappings.ToList())
                {
                    // A data mapping survives when at least one of its data element or operation
                    // references exists and is not deleted. For example, a null data element with
                    // a live operation keeps the mapping, while a deleted data element with a null
                    // operation removes it.
                    IPropertyDescriptor<IVariableDataPrototypeInSystemInstanceRef>? dataElementDescriptor = dataMapping.GetDataElementRefDescriptor();
                    IPropertyDescriptor<IOperationInSystemInstanceRef>? operationDescriptor = dataMapping.GetOperationRefDescriptor();
                    IVariableDataPrototypeInSystemInstanceRef? dataElement = dataElementDescriptor?.Value;
                    IOperationInSystemInstanceRef? operation = operationDescriptor?.Value;
                    if ((dataElement == null || dataElement.IsDeleted)
                            && (operation == null || operation.IsDeleted))
                    {
                        systemMapping.DataMappings.Remove(dataMapping);
                    }
                }

                // Constraints
                foreach (IMappingConstraint mappingConstraint in systemMapping.MappingConstraints.ToList())
                {
                    IListDescriptor<IComponentInSystemInstanceRef>? compRefDescriptors = mappingConstraint.GetComponentRefsDescriptor();
                    // The constraint is kept only when the descriptor exists, is non-empty and
                    // holds at least one non-deleted reference; a null or empty list removes it
                    // just like an all-deleted one.
                    if (compRefDescriptors != null && compRefDescriptors.Count != 0 && !compRefDescriptors.All(compref => compref.IsDeleted))
                    {
                        continue;
                    }
                    systemMapping.MappingConstraints.Remove(mappingConstraint);
                }
                foreach (ISignalPathConstraint constraint in systemMapping.SignalPathConstraints.ToList())
                {
                    IListDescriptor<ISwcToSwcOperationArguments>? opArgsDescriptor = constraint.GetOperationArgumentsDescriptor();
                    IListDescriptor<ISwcToSwcSignal>? signalsDescriptor = constraint.GetSignalsDescriptor();
                    // These lists flatten references across all operation-argument and signal
                    // entries, so one live reference anywhere in the constraint is enough to keep
                    // it.
                    List<IOperationInSystemInstanceRef>? opRefs = opArgsDescriptor?.SelectMany(opArgs => opArgs.OperationIrefs).ToList();
                    List<IVariableDataPrototypeInSystemInstanceRef>? deRefs = signalsDescriptor?.SelectMany(signal => signal.DataElementIrefs).ToList();
                    // Either list with a live reference keeps the constraint; it is removed only
                    // when both lists are null, empty or entirely deleted.
                    if (opRefs != null && opRefs.Count != 0 && !opRefs.All(opRef => opRef.IsDeleted))
                    {
                        continue;
                    }
                    if (deRefs != null && deRefs.Count != 0 && !deRefs.All(deRef => deRef.IsDeleted))
                    {
                        continue;
                    }
                    systemMapping.SignalPathConstraints.Remove(constraint);
                }

                // Mappings
                // Swc To Ecu
                foreach (ISwcToEcuMapping mapping in systemMapping.SwMappings.ToList())
                {
                    // The Count check stops an empty list from counting as kept. For example,
                    // references [deleted X, live Y] keep the mapping, while [] or [deleted X]
                    // remove it.
                    if (mapping.ComponentIrefs.Count != 0 && !mapping.ComponentIrefs.All(iref => iref.IsDeleted))
                    {
                        continue;
                    }
                    systemMapping.SwMappings.Remove(mapping);
                }
                // Swc To Impl
                foreach (ISwcToImplMapping mapping in systemMapping.SwImplMappings.ToList())
                {
                    // Same rule as the ECU mappings above, applied to implementation mappings.
                    if (mapping.ComponentIrefs.Count != 0 && !mapping.ComponentIrefs.All(iref => iref.IsDeleted))
                    {
                        continue;
                    }
                    systemMapping.SwImplMappings.Remove(mapping);
                }
                foreach (IEcuResourceEstimation estimation in systemMapping.ResourceEstimations.ToList())
                {
                    // An estimation is removed when it refers to no ECU mapping or when every
                    // referenced mapping is flagged deleted.
                    if (estimation.SwCompToEcuMappingRefs.Count != 0 && !estimation.SwCompToEcuMappingRefs.All(iref => iref.IsDeleted))
                    {
                        continue;
                    }
                    systemMapping.ResourceEstimations.Remove(estimation);
                }
            }
        }

        /// <summary>
        /// Transforms a <see cref="IComponentInSystemInstanceRef"/>.
        /// </summary>
        /// <param name="swa">The target <see cref="IRootSwCompositionPrototype"/> context composition to transform the instance reference with.</param>
        /// <param name="instRef">The instance reference to transform.</param>
        private void TransformComponentSystemInstanceRef(IRootSwCompositionPrototype swa, IComponentInSystemInstanceRef instRef)
        {
            // References deleted earlier are skipped so they are not processed again.
            if (instRef.IsDeleted)
            {
                return;
            }
            IRootSwCompositionPrototype? originalContextSwcRef = instRef.ContextCompositionRef.Value;
            // The source path is copied before the context list is rewritten in place below. The
            // target lookup must still use the original path as its key.
            List<ISwComponentPrototype> contextComponentRef = instRef.ContextComponentRef.ToList();
            // Short-circuit order matters: the target is replaced only after the context list has
            // been rebuilt successfully, and any failing check stops the later replacements.
            if (originalContextSwcRef == null || originalContextSwcRef.IsDeleted
                || instRef.TargetComponentRef.AUTOSARReference.AccessError == ORTargetAccessErrorKind.Deleted
                || !ReplaceORListDescriptorTargets(instRef.ContextComponentRef, swa, ReplacedSwcPrototypes)
                || !ReplaceORDescriptorTarget(instRef.TargetComponentRef, ReplacedSwcPrototypes.Get(swa, contextComponentRef)))
            {
                // The deleted reference is what makes the pruning pass in TransformMappings drop
                // the mappings that depended on it.
                instRef.Delete();
                return;
            }
        }

        /// <summary>
        /// Transforms a <see cref="IOperationInSystemInstanceRef"/>.
        /// </summary>
        /// <param name="swa">The target <see cref="IRootSwCompositionPrototype"/> context composition to transform the instance reference with.</param>
        /// <param name="instRef">The instance reference to transform.</param>
        private void TransformOperationSystemInstanceRef(IRootSwCompositionPrototype swa, IOperationInSystemInstanceRef instRef)
        {
            IRootSwCompositionPrototype? originalContextSwcRef = instRef.ContextCompositionRef.Value;
            // The copied source path is the key into the port table, so the lookup is unaffected
            // by the list rewrite below.
            List<ISwComponentPrototype> contextComponentRef = instRef.ContextComponentRef.ToList();
            // The context port is replaced before the component list; if the port lookup fails,
            // the list is left untouched and the reference is deleted.
            if (originalContextSwcRef == null || originalContextSwcRef.IsDeleted
                || instRef.TargetOperationRef.AUTOSARReference.AccessError == ORTargetAccessErrorKind.Deleted
                || !ReplaceORDescriptorTarget(instRef.ContextPortRef, ReplacedPorts.Get(swa, contextComponentRef))
                || !ReplaceORListDescriptorTargets(instRef.ContextComponentRef, swa, ReplacedSwcPrototypes))
            {
                instRef.Delete();
                return;
            }
        }

        /// <summary>
        /// Transforms a <see cref="IVariableDataPrototypeInSystemInstanceRef"/>.
        /// </summary>
        /// <param name="swa">The target <see cref="IRootSwCompositionPrototype"/> context composition to transform the instance reference with.</param>
        /// <param name="instRef">The instance reference to transform.</param>
        private void TransformVariableSystemInstanceRef(IRootSwCompositionPrototype swa, IVariableDataPrototypeInSystemInstanceRef instRef)
        {
            IRootSwCompositionPrototype? originalContextSwcRef = instRef.ContextCompositionRef.Value;
            // Same source-path snapshot as for operations: it keys the port lookup for this
            // composition.
            List<ISwComponentPrototype> contextComponentRef = instRef.ContextComponentRef.ToList();
            // Same checks and order as the operation case, here guarding the target data
            // prototype.
            if (originalContextSwcRef == null || originalContextSwcRef.IsDeleted
                || instRef.TargetDataPrototypeRef.AUTOSARReference.AccessError == ORTargetAccessErrorKind.Deleted
                || !ReplaceORDescriptorTarget(instRef.ContextPortRef, ReplacedPorts.Get(swa, contextComponentRef))
                || !ReplaceORListDescriptorTargets(instRef.ContextComponentRef, swa, ReplacedSwcPrototypes))
            {
                instRef.Delete();
                return;
            }
        }

        /// <summary>
        /// Transforms a <see cref="IPortGroupInSystemInstanceRef"/>.
        /// </summary>
        /// <param name="swa">The target <see cref="IRootSwCompositionPrototype"/> context composition to transform the instance reference with.</param>
        /// <param name="instRef">The instance reference to transform.</param>
        private void TransformPortGroupSystemInstanceRef(IRootSwCompositionPrototype swa, IPortGroupInSystemInstanceRef instRef)
        {
            IRootSwCompositionPrototype? originalContextSwcRef = instRef.ContextCompositionRef.Value;
            // The snapshot keys the port group table after the context list has been rewritten.
            List<ISwComponentPrototype> contextComponentRef = instRef.ContextComponentRef.ToList();
            // Same order as the component case: the context list first, then the target port group
            // looked up by composition and source path.
            if (originalContextSwcRef == null || originalContextSwcRef.IsDeleted
                || instRef.TargetRef.AUTOSARReference.AccessError == ORTargetAccessErrorKind.Deleted
                || !ReplaceORListDescriptorTargets(instRef.ContextComponentRef, swa, ReplacedSwcPrototypes)
                || !ReplaceORDescriptorTarget(instRef.TargetRef, ReplacedPortGroups.Get(swa, contextComponentRef)))
            {
                instRef.Delete();
                return;
            }
        }

        /// <summary>
        /// Helper method to replace an or descriptor target.
        /// </summary>
        /// <typeparam name="TDescr">Type used by the descriptor.</typeparam>
        /// <typeparam name="TDict">Type used as the key and value of the dictionary.</typeparam>
        /// <param name="descriptor">The descriptor.</param>
        /// <param name="replaced">The dictionary with source to target mapping.</param>
        /// <returns>True if the descriptor was successfully replaced.</returns>
        private static bool ReplaceORDescriptorTarget<TDescr, TDict>(IARPropertyDescriptor<TDescr> descriptor,
                                                                         IDictionary<TDict, TDict>? replaced)
            where TDescr : class, TDict
            where TDict : class, IReferrable
        {
            // The method returns true when it changes nothing as well as when it replaces the
            // target; false means only that a matching entry is null or deleted.
            TDict? value = descriptor.Value;
            // A null value, a missing table or an absent key leaves the descriptor as it is and
            // counts as success.
            if (value != null && replaced != null && replaced.ContainsKey(value))
            {
                TDict? replacedValue = replaced[value];
                // A key that maps to null marks the element for deletion, and a deleted
                // replacement is treated the same way.
                if (replacedValue == null || replacedValue.IsDeleted)
                {
                    return false;
                }

                // The cast is needed because the table is typed by the base TDict, while the
                // descriptor requires the narrower TDescr.
                descriptor.Set((TDescr)replacedValue);
            }
            return true;
        }

        /// <summary>
        /// Helper method to replace the targets of a list descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <param name="swa">The <see cref="IRootSwCompositionPrototype"/> context composition for the target.</param>
        /// <param name="replaced">The dictionary with source to target mapping.</param>
        /// <returns>True if the targets of the list descriptor were successfully replaced.</returns>
        private static bool ReplaceORListDescriptorTargets(IARListDescriptor<ISwComponentPrototype> descriptor,
                                                           IRootSwCompositionPrototype swa,
                                                           SwaSwcPathDict<ISwComponentPrototype, ISwComponentPrototype> replaced)
        {
            // Needs to be replaced, because replacing a target within the list does modify the list.
            if (descriptor.Count > 0)
            {
                // relativePath collects the source prototypes already visited, so each element is
                // looked up under the path of the elements before it.
                List<ISwComponentPrototype> relativePath = new();
                List<ISwComponentPrototype> targets = descriptor.ToList();
                descriptor.Clear();
                foreach (ISwComponentPrototype sourceTarget in targets)
                {
                    // For a context list [A, B], A is looked up with path [] and B with path [A],
                    // both under swa.
                    ISwComponentPrototype? newTarget = replaced.Get(swa, relativePath, sourceTarget);
                    // NOTE: A delete target null value in the dictionary means that the mapping should be deleted.
                    if (replaced.Contains(swa, relativePath, sourceTarget))
                    {
                        if (newTarget == null || newTarget.IsDeleted)
                        {
                            // The descriptor then holds only the elements added so far; callers
                            // delete the whole reference when this returns false.
                            return false;
                        }
                    }
                    // Elements without a table entry are re-added unchanged.
                    descriptor.Add(newTarget ?? sourceTarget);
                    // The source prototype, not its replacement, extends the path, because the
                    // table keys are source paths.
                    relativePath.Add(sourceTarget);
                }
            }
            // An empty list needs no replacement and reports success.
            return true;
        }
        #endregion
    }
}
