/*
 * Moves port data mappings onto the replacement root composition prototype of a system extract.
 * DelegatePortsToSwa walks the pending component paths, ports and elements in sorted order. It
 * resolves each port and prototype path to its replacement and swaps every data mapping for its
 * replacement through ReplaceDataMappings. When a replacement was already claimed by an earlier
 * element, CreateEmptyDataMappingToSameSignal adds a fresh mapping to the same signal or signal
 * group instead. A port interface mapping set is created at most once per call, the first time an
 * element maps to a different name.
 */
using torneTec.SystemDesk.DomainModel.AUTOSAR.GenericStructure.GeneralTemplateClasses;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.PortInterface;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.DataMapping;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.Fibex.FibexCore;
using torneTec.SystemDesk.DomainModel.EntityFoundation.Core;
using torneTec.SystemDesk.DomainModel.EntityFoundation.EntityDescriptors;
using torneTec.SystemDesk.Components.SystemExtract.Internal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.SystemDesk.Components.SystemExtract
{
    public partial class SystemExtractExporter
    {
        void DelegatePortsToSwa(IRootSwCompositionPrototype swa)
        {
            var replacedSwa = ReplacedRootPrototypes[swa];
            IPortInterfaceMappingSet pimSet = null;
            var alreadyReroutedMappings = new HashSet<IDataMapping>();

            // Sorting by the joined short-name path, such as "//A/B", fixes the order of
            // processing; that matters because the first element to claim a replacement mapping
            // keeps it, and later ones get new mappings.
            foreach (var swcPath in ToBeReroutedDataElements.OrderBy(entry => entry.Key.Aggregate("/", (a, p) => a + "/" + p.ShortName.Value)))
            {
                var path = swcPath.Key;
                foreach (var toBeReroutedPort in swcPath.Value.OrderBy(entry => entry.Key.ShortName.Value))
                {
                    var port = toBeReroutedPort.Key;
                    // Falls back to the original port when no replacement is registered for this
                    // swa and path.
                    var delegatedPort = ReplacedPorts.Get(swa, path, port) ?? port;

                    var i = 0;
                    // The lambda captures i and increments it per component, so each prototype is
                    // looked up with the path prefix before it: for [A, B, C], A uses [], B uses
                    // [A] and C uses [A, B]. The list stays null when the port has no element
                    // entries.
                    var pathForSwa = toBeReroutedPort.Value.Count <= 0
                        ? null
                        : path.Select(swc => ReplacedSwcPrototypes.Get(swa, path.Take(i++).ToList(), swc)).ToList();

                    foreach (var elementsMapping in toBeReroutedPort.Value.OrderBy(entry => entry.Key.ShortName.Value))
                    {
                        var mappings = elementsMapping.Value;

                        // Rewrites the mapping sets in place before delegation, so
                        // DelegatePortToSwa receives the replacements.
                        ReplaceDataMappings(mappings, alreadyReroutedMappings);


                        if (pimSet == null)
                        {
                            // An element whose key differs from its mapped name (Item1) needs a
                            // port interface mapping, so the set is created on the first such case
                            // and reused afterwards.
                            var rename = mappings.Any(elemEntry => elemEntry.Key != elemEntry.Value.Item1);

                            if (rename)
                                pimSet = SysExtract.CreatePortInterfaceMappingSetForSystemExtract();
                        }

                        DelegatePortToSwa(replacedSwa, pathForSwa, delegatedPort, mappings, pimSet);
                    }
                }
            }
        }

        private void ReplaceDataMappings(IEnumerable<KeyValuePair<string, Tuple<string, ISet<IDataMapping>>>> dataElementsMappings, ISet<IDataMapping> alreadyReroutedMappings)
        {
            // Entries with a null or empty mapping set are skipped.
            foreach (var elemEntry in dataElementsMappings.Where(entry => entry.Value.Item2 != null && entry.Value.Item2.Count > 0).ToArray())
            {
                var mappings = elemEntry.Value.Item2;
                // Iterates over a snapshot because the loop removes from and adds to the same set.
                foreach (var mapping in mappings.ToArray())
                {
                    var replacement = ReplacedDataMappings[mapping];

                    // A replacement already used by an earlier element is not shared; a new
                    // mapping to the same signal takes its place.
                    if (alreadyReroutedMappings.Contains(replacement))
                    {
                        replacement = CreateEmptyDataMappingToSameSignal(mapping, replacement);
                    }
                    else
                    {
                        alreadyReroutedMappings.Add(replacement);
                    }

                    mappings.Remove(mapping);
                    mappings.Add(replacement);
                }
            }
        }

        /// <summary>
        /// Adds a mapping to the replacement's owner with a new data element reference and the
        /// original's signal or signal group, and returns null for any other mapping kind.
        /// </summary>
        private IDataMapping CreateEmptyDataMappingToSameSignal(IDataMapping mapping, IDataMapping transMapping)
        {
            var owner = (ISystemMapping)mapping.Owner;
            var newOwner = (ISystemMapping)transMapping.Owner;

            // Builds a property path such as "<name>[3]." that locates the original mapping in the
            // warning raised below.
            var path = owner.DataMappings.GetGuiPropertyName + "[" + owner.DataMappings.IndexOf(mapping) + "].";

            if (mapping is ISenderReceiverToSignalMapping s2s)
            {
                var newMapping = newOwner.DataMappings.AddNewSenderReceiverToSignalMapping(false);

                newMapping.DataElementIref.SetNew(false);
                var signal = s2s.SystemSignalRef.Value;
                // When the signal target is missing or deleted, the new mapping is returned
                // without a signal reference.
                if (WarningHelper.TargetIsMissingOrDeleted(Sys, owner, path, s2s.SystemSignalRef, null))
                    return newMapping;
                newMapping.SystemSignalRef.Set(signal);
                return newMapping;
            }

            if (mapping is ISenderReceiverToSignalGroupMapping s2sg)
            {
                var newMapping = newOwner.DataMappings.AddNewSenderReceiverToSignalGroupMapping(false);

                newMapping.DataElementIref.SetNew(false);

                var signalGroup = s2sg.SignalGroupRef.Value;
                if (WarningHelper.TargetIsMissingOrDeleted(Sys, owner, path, s2sg.SignalGroupRef, null))
                    return newMapping;
                newMapping.SignalGroupRef.Set(signalGroup);
                return newMapping;
            }

            return null;
        }
    }
}
