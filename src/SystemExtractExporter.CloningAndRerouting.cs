/*
 * Cloning a composition type for a system extract copies the type, then records every cloned
 * prototype, connector, port and port group per root composition and prototype path in the
 * Replaced* tables. It then points the cloned instance refs at those replacements. SetUniqueName
 * moves each clone into a cached clone package and gives it a unique short name.
 * RerouteConnections resets the reroute state, removes connections of removed SWCs deepest path
 * first, then delegates ports to the root composition. The Replaced* entries written here are the
 * lookups that later instance-ref rewriting in this file reads.
 */
using torneTec.SystemDesk.Components.AutosarSerializer.ExportedTypes;
using torneTec.SystemDesk.Components.DialogManager.ExportedTypes;
using torneTec.SystemDesk.Components.SystemExtract.ExportedTypes;
using torneTec.SystemDesk.Components.SystemExtract.Internal;
using torneTec.SystemDesk.DomainModel.AUTOSAR.GenericStructure.GeneralTemplateClasses;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.PortInterface;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.DataMapping;
using torneTec.SystemDesk.DomainModel.EntityFoundation.Core;
using torneTec.SystemDesk.DomainModel.EntityFoundation.EntityDescriptors;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows;

namespace torneTec.SystemDesk.Components.SystemExtract
{
    public partial class SystemExtractExporter
    {
        /// <summary>
        /// Returns a renamed deep copy of swcType. Each original-to-clone pair is registered under
        /// swa and path, so a clone of the same type at another path gets separate entries.
        /// </summary>
        ICompositionSwComponentType CloneComposition(IRootSwCompositionPrototype swa, IList<ISwComponentPrototype> path, ICompositionSwComponentType swcType)
        {
            ICloneProtocol cloneProcess = null;
            ICompositionSwComponentType clone = swcType.DeepCopyForSystemExtract(out cloneProcess);
            // Runs before the mapping loop, so references the copy could not resolve point to a
            // clone or the original before any mapping is read.
            cloneProcess.ForceUnresolvedORefsToCloneOrOriginal();
            SetUniqueName(clone);
            foreach (DictionaryEntry mapping in cloneProcess)
            {
                // The DEBUG suffix is appended to the clone (mapping.Value), not the original key.
                if (DEBUG && mapping.Key is IReferrable)
                {
                    ((IReferrable)mapping.Value).ShortName.Set(((IReferrable)mapping.Value).ShortName.Value + "_cloned");
                }
                // Only these four kinds of objects are recorded; other cloned objects stay
                // reachable only through cloneProcess.
                if (mapping.Key is ISwComponentPrototype)
                {
                    ReplacedSwcPrototypes.Set(swa, path, (ISwComponentPrototype)mapping.Key, (ISwComponentPrototype)mapping.Value);
                }
                else if (mapping.Key is ISwConnector)
                {
                    ReplacedConnectors.Set(swa, path, (ISwConnector)mapping.Key, (ISwConnector)mapping.Value);
                }
                else if (mapping.Key is IPortPrototype)
                {
                    ReplacedPorts.Set(swa, path, (IPortPrototype)mapping.Key, (IPortPrototype)mapping.Value);
                }
                else if (mapping.Key is IPortGroup)
                {
                    ReplacedPortGroups.Set(swa, path, (IPortGroup)mapping.Key, (IPortGroup)mapping.Value);
                }
            }
            foreach (IPortInCompositionTypeInstanceRef oldIref in cloneProcess.Keys.OfType<IPortInCompositionTypeInstanceRef>())
            {
                var owner = (ISwConnector)oldIref.Owner;
                // Builds the property-name prefix for warnings. For an assembly connector it is
                // the provider or requester ref, whichever is oldIref. Any other owner is cast as
                // a delegation connector and uses its inner port ref.
                string context = ((owner is IAssemblySwConnector) ?
                    (((IAssemblySwConnector)owner).ProviderIref.Value == oldIref ?
                        ((IAssemblySwConnector)owner).ProviderIref.GetGuiPropertyName :
                        ((IAssemblySwConnector)owner).RequesterIref.GetGuiPropertyName) :
                    ((IDelegationSwConnector)owner).InnerPortIref.GetGuiPropertyName) + ".";
                var newIref = (IPortInCompositionTypeInstanceRef)(cloneProcess[oldIref]);
                var contextComponentDescriptor = oldIref.GetContextComponentDescriptor();
                // When the context prototype is missing or deleted, the cloned ref keeps both its
                // copied context and target port.
                if (!WarningHelper.TargetIsMissingOrDeleted<ISwComponentPrototype>(this.Sys, owner, context, contextComponentDescriptor))
                {
                    ISwComponentPrototype referredContext = contextComponentDescriptor.Value;
                    ISwComponentPrototype replacedContext = ReplacedSwcPrototypes.Get(swa, path, referredContext);
                    if (replacedContext != null)
                    {
                        newIref.SetContextComponent(replacedContext);
                    }

                    var targetPortDescriptor = oldIref.GetTargetPortDescriptor();
                    if (!WarningHelper.TargetIsMissingOrDeleted(this.Sys, owner, context, targetPortDescriptor))
                    {
                        IPortPrototype referredPort = (IPortPrototype)targetPortDescriptor.GetValue;
                        // The port lookup path ends with the original context, not its
                        // replacement, because the Replaced* tables are keyed by original
                        // prototypes. Example: path [A] and context B look up ports registered
                        // under [A, B].
                        IPortPrototype replacedPort = ReplacedPorts.Get(swa, new List<ISwComponentPrototype>(path) { referredContext }, referredPort);
                        if (replacedPort != null)
                        {
                            newIref.SetTargetPort(replacedPort);
                        }
                    }
                }
            }
            foreach (IInnerPortGroupInCompositionInstanceRef oldIref in cloneProcess.Keys.OfType<IInnerPortGroupInCompositionInstanceRef>())
            {
                var owner = (IPortGroup)oldIref.Owner;
                string context = $"{owner.InnerGroupIrefs.GetGuiPropertyName}[{owner.InnerGroupIrefs.IndexOf(oldIref)}].";
                var newIref = (IInnerPortGroupInCompositionInstanceRef)(cloneProcess[oldIref]);
                if (!WarningHelper.TargetsAreMissingOrDeleted<ISwComponentPrototype>(this.Sys, owner, context, oldIref.ContextRef))
                {
                    // The contexts are copied before Clear so the original chain is still
                    // available for both the rebuild and the port-group lookup below.
                    var oldContexts = newIref.ContextRef.ToList();
                    if (newIref.ContextRef.Count > 0)
                    {
                        newIref.ContextRef.Clear();
                        var currentPath = new List<ISwComponentPrototype>(path);
                        foreach (ISwComponentPrototype oldContext in oldContexts)
                        {
                            // Each context is looked up under the path of the contexts before it,
                            // which grows by one original prototype per step. Example: contexts
                            // [B, C] under path [A] are looked up under [A] and then [A, B]. An
                            // unreplaced context is kept as it was.
                            ISwComponentPrototype replacedContext = ReplacedSwcPrototypes.Get(swa, currentPath, oldContext);
                            newIref.ContextRef.Add(replacedContext ?? oldContext);
                            currentPath.Add(oldContext);
                        }
                    }

                    if (!WarningHelper.TargetIsMissingOrDeleted<IPortGroup>(this.Sys, owner, context, oldIref.TargetRef))
                    {
                        IPortGroup oldPortGroup = oldIref.TargetRef.Value;
                        // The lookup path is the composition path followed by the full original
                        // context chain, matching the keys used for port groups inside nested
                        // clones.
                        IPortGroup replacedPortGroup = ReplacedPortGroups.Get(swa, path.Concat(oldContexts).ToList(), oldPortGroup);
                        if (replacedPortGroup != null)
                        {
                            newIref.TargetRef.Set(replacedPortGroup);
                        }
                    }
                }
            }
            return clone;
        }

        /// <summary>
        /// Takes the clone's package before the move. The DEBUG branch below still checks names
        /// against that original package.
        /// </summary>
        void SetUniqueName(IPackageableElement cloned)
        {
            IARPackage package = cloned.OwningPackage;

            // Unless the package's parent already has an entry in ClonesPackages, the clone is
            // moved into a clone subpackage. That subpackage is created at most once per package
            // and then reused from ClonesPackages.
            if (package.OwningPackage == null || !ClonesPackages.ContainsKey(package.OwningPackage))
            {
                IARPackage parentClone = ClonesPackages.ContainsKey(package) ? ClonesPackages[package] : null;
                if (parentClone == null)
                {
                    // The default-name helper chooses the subpackage name from ClonePackageName in
                    // the context of package.
                    parentClone = package.CreatePackageForSystemExtract(ElementNameHelper.CreateNewDefaultName(package, ClonePackageName, ClonePackageName));
                    ClonesPackages.Add(package, parentClone);
                }
                package.MoveElementTo(cloned, parentClone);
            }
            
            if (!this.DEBUG)
            {
                string baseName = cloned.ShortName.Value;
                bool useSeparator = !baseName.EndsWith("_");
                int counter = 0;
                // Suffixes are tried against the other elements of the clone's current package.
                // Example: "Ctrl" with a sibling "Ctrl" becomes "Ctrl_1", or "Ctrl_2" if "Ctrl_1"
                // also exists. For "Ctrl_" no extra underscore is added, giving "Ctrl_1".
                while (cloned.OwningPackage.Elements.Any((IPackageableElement x) => x != cloned && x.ShortName.Value == cloned.ShortName.Value))
                {
                    cloned.ShortName.Set(baseName + (useSeparator ? "_" : string.Empty) + (++counter));
                }
                return;
            }

            // In DEBUG mode, names already handed out per original package are remembered in
            // ClonedNames. A later clone then skips them even if those elements were moved
            // elsewhere.
            ISet<string> ClonedNamesInPackage = ClonedNames.ContainsKey(package) ? ClonedNames[package] : null;
            string result;
            string cloneNameBase = cloned.ShortName.Value + "_";
            int cloneIndex = 0;
            do
            {
                // Numbering starts at 1, so the first candidate for "X" is "X_1".
                result = cloneNameBase + (++cloneIndex).ToString();
            } while (
                    package != null &&
                    (
                        package.Elements.Any((IPackageableElement elem) => elem.ShortName.Value == result)
                        ||
                        (ClonedNamesInPackage != null && ClonedNamesInPackage.Contains(result))
                    )
                );
            cloned.ShortName.Set(result);
            if (ClonedNamesInPackage != null)
            {
                ClonedNamesInPackage.Add(result);
            }
            else
            {
                ClonedNames.Add(package, new HashSet<string>() { result });
            }
        }

        void RerouteConnections(IRootSwCompositionPrototype swa, SortedSwcPathList<ISwComponentPrototype> removedSwcs)
        {
            // Both collections are recreated before the removal and delegation steps, so entries
            // from an earlier reroute are dropped.
            ToBeReroutedDataElements = new SwcPathDictDict<IPortPrototype, IPortPrototype, IDictionary<string, Tuple<string, ISet<IDataMapping>>>>();
            RemovedAssemblyEnds = new SwcPathSet<IPortPrototype>();

            // remove dangling connections to removed SWCs
            RemoveConnections(swa, removedSwcs);

            // delegate all ports not previously connected to anything in the composition
            DelegatePortsToSwa(swa);
        }

        void RemoveConnections(IRootSwCompositionPrototype swa, SortedSwcPathList<ISwComponentPrototype> removedSwcs)
        {
            // Each path is keyed as "/" followed by "/name" per prototype, for example [A, B]
            // gives "//A/B". Sorting descending puts "//A/B" before its prefix "//A", so nested
            // removed SWCs are handled before their parents.
            foreach (IList<ISwComponentPrototype> path in removedSwcs.Keys.OrderByDescending((entry) => entry.Aggregate("/", (string a, ISwComponentPrototype p) => a + "/" + p.ShortName.Value)))
            {
                // Prototypes and, below, ports are ordered by short name, so connections are
                // always removed in the same order.
                foreach (ISwComponentPrototype prototype in removedSwcs[path].OrderBy((entry) => entry.ShortName.Value))
                {
                    ISwComponentType swc = prototype.TypeTref.Value;
                    if (swc != null && !swc.IsDeleted)
                    {
                        // ToArray iterates over a snapshot of the ports, so changes to swc.Ports
                        // during removal cannot disturb the loop.
                        foreach (IPortPrototype port in swc.Ports.OrderBy((entry) => entry.ShortName.Value).ToArray())
                        {
                            var portIfDescriptor = port.GetInterfaceDescriptor();
                            ISenderReceiverInterface sr = portIfDescriptor.GetValue as ISenderReceiverInterface;
                            // Only ports whose interface is present, not deleted, and
                            // sender-receiver are processed. Other ports keep their connections
                            // here.
                            if (!WarningHelper.TargetIsMissingOrDeleted(this.Sys, port, portIfDescriptor.GetGuiPropertyName, portIfDescriptor, null) && sr != null)
                            {
                                // Maps each data element's short name to its name and an empty
                                // mapping set. Two data elements with the same short name would
                                // make ToDictionary throw.
                                var dataElementNameAndConnections =
                                    sr.DataElements.ToDictionary(elem => elem.ShortName.Value, elem => new Tuple<string, ISet<IDataMapping>>(elem.ShortName.Value, new HashSet<IDataMapping>()));
                                // The prototype is appended to its container path, giving the full
                                // path of the port's owner.
                                RemoveConnectionUpToAssembly(swa, new List<ISwComponentPrototype>(path) { prototype }, port, dataElementNameAndConnections, true);
                            }
                        }
                    }
                }
            }
            // update assemblies directly connected to handled swcs to compatible interfaces
            CheckAssemblyCompatibility(swa, new List<ISwComponentPrototype>());
        }
    }
}
