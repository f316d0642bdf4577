/*
 * Removes or narrows the connectors that touch a port being dropped from an exported system,
 * working on the replaced copies of the compositions while reading the original model. It walks
 * the connectors of the composition that directly contains the port's owner and handles each kind
 * differently. Assembly partners have their data elements queued for rerouting. Delegations are
 * followed outward by recursing on the composition's outer port, until the root composition is
 * reached. Every lookup goes through the Replaced* tables, keyed by the software architecture and
 * a prototype path, so original elements and their replaced copies stay paired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.SystemDesk.Components.SystemExtract.Internal;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.PortInterface;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.DataMapping;

namespace torneTec.SystemDesk.Components.SystemExtract
{
    public partial class SystemExtractExporter
    {
        /// <summary>
        /// Propagiert die ConnectionRemovals bis hoch in die an die Vaterkomposition
        /// </summary>
        private void RemoveConnectionUpToAssembly(IRootSwCompositionPrototype swa, IList<ISwComponentPrototype> portPath, 
            IPortPrototype port, IDictionary<string, Tuple<string, ISet<IDataMapping>>> dataElements, bool remove)
        {
            // portPath runs from the root composition down to the prototype that owns port, so its
            // last entry is that owner.
            ISwComponentPrototype swcPrototype = portPath.Last();
            List<ISwComponentPrototype> swcCompositionPath = portPath.Take(portPath.Count - 1).ToList();
            ISwComponentPrototype swcCompositionPrototype = swcCompositionPath.Count > 0 ? swcCompositionPath.Last() : null;
            // With portPath [C, S], S sits in C's type; with a one-entry path the owner sits
            // directly in the root composition of swa.
            ICompositionSwComponentType currentComposition = swcCompositionPrototype != null ? (ICompositionSwComponentType) swcCompositionPrototype.TypeTref.Value : swa.SoftwareCompositionTref.Value;
            if (currentComposition == null)
            {
                // this is the reference SWA
                return;
            }
            List<ISwComponentPrototype> compositionPath = swcCompositionPath.Count > 0 ? swcCompositionPath.Take(swcCompositionPath.Count - 1).ToList() : null;
            ISwComponentPrototype compositionPrototype = (compositionPath != null) ? ReplacedSwcPrototypes.Get(swa, compositionPath, swcCompositionPrototype) : null;
            // parentComposition is the replaced counterpart of currentComposition, and removals go
            // there: for [C, S] it is the type of C's replacement, at root level the replaced
            // root's composition. It stays null if C has no replacement, and then nothing is
            // removed.
            ICompositionSwComponentType parentComposition = (swcCompositionPrototype == null) ? ReplacedRootPrototypes[swa].SoftwareCompositionTref.Value : (compositionPrototype != null) ? compositionPrototype.TypeTref.ValueAs<ICompositionSwComponentType>() : null;
            UpdateCurrentDataElements(dataElements, swa, portPath, port);
            int i = 0;
            ISwComponentPrototype replacedSwcPrototype = ReplacedSwcPrototypes.Get(swa, swcCompositionPath, swcPrototype);
            IPortPrototype replacedPort = ReplacedPorts.Get(swa, portPath, port);
            // ToArray iterates a copy of the connector list, and i counts the filtered elements in
            // order, so the GUI property name carries each connector's index.
            foreach (ISwConnector conn in currentComposition.Connectors.ToArray().Where(conn =>
                         !WarningHelper.TargetIsUnsetOrDeleted(Sys, currentComposition, currentComposition.Connectors.GetGuiPropertyName + "[" + i++ + "].", conn)))
            {
                // The replaced connector is looked up under the composition path, because
                // connectors belong to the composition and not to a component.
                ISwConnector replacedConnector = ReplacedConnectors.Get(swa, swcCompositionPath, conn);
                // A replaced connector whose target is already deleted is dropped before any
                // further handling.
                if (replacedConnector != null && parentComposition != null && IsReferencingADeletedElement(replacedConnector))
                {
                    parentComposition.Connectors.Remove(replacedConnector);
                }
                IPortPrototype aPort;
                if (conn is IAssemblySwConnector asc)
                {
                    if (IsAssemblyToSwcPort(asc, swcPrototype, port, out var rPrototype, out aPort))
                    {
                        // This is the port path of the assembly partner, a sibling of swcPrototype
                        // inside the same composition.
                        List<ISwComponentPrototype> replacedSwcCompositionPath = new(swcCompositionPath) { rPrototype };
                        IPortPrototype replacedAPort = ReplacedPorts.Get(swa, replacedSwcCompositionPath, aPort);
                        // RemovePortOrReduceInterface may set remove and reports a narrowed
                        // interface through reducedInterface, which is null when no narrowing
                        // applies.
                        RemovePortOrReduceInterface(swa, portPath, replacedConnector, replacedSwcPrototype, port, replacedPort, dataElements.Keys, out var reducedInterface, ref remove);
                        if (replacedConnector != null && !replacedConnector.IsDeleted)
                        {
                            if (!remove && reducedInterface != null && aPort != null)
                            {
                                var usedDEs = GetUsedDataElements(replacedConnector, port, replacedPort, aPort, replacedAPort);
                                // Even when the port survives with a reduced interface, the
                                // connector is dropped if none of the remaining data elements is
                                // carried over it.
                                if (reducedInterface.DataElements.All(elem => !usedDEs.Contains(elem.ShortName.Value)))
                                {
                                    remove = true;
                                }
                            }
                            if (remove && parentComposition != null)
                            {
                                parentComposition.Connectors.Remove(replacedConnector);
                            }
                        }
                        if (aPort != null)
                        {
                            // Without a reduced interface, this end is recorded as removed, and
                            // any rerouting queued for it toward aPort is cancelled.
                            if (reducedInterface == null)
                            {
                                RemovedAssemblyEnds.Add(portPath, port);
                                IDictionary<IPortPrototype, IDictionary<string, Tuple<string, ISet<IDataMapping>>>> raAndInnerAssembly = ToBeReroutedDataElements.Get(portPath, port);
                                if (raAndInnerAssembly != null && raAndInnerAssembly.ContainsKey(aPort))
                                {
                                    raAndInnerAssembly.Remove(aPort);
                                }
                            }
                            // Rerouting is queued only while the partner end is not already
                            // recorded as removed, after the connector's port interface mapping
                            // renames the data elements.
                            if (!RemovedAssemblyEnds.Contains(replacedSwcCompositionPath, aPort))
                            {
                                IVariableAndParameterInterfaceMapping varParaIfMapping = asc.MappingRef.ValueAs<IPortInterfaceMapping>() as IVariableAndParameterInterfaceMapping;
                                IDictionary<string, Tuple<string, ISet<IDataMapping>>> newDataElements = ApplyPortInterfaceMapping(varParaIfMapping, port, aPort, dataElements);
                                AddOrUpdateToBeReroutedDataElements(port, replacedSwcCompositionPath, aPort, newDataElements);
                            }
                        }
                    }
                }
                else if (conn is not IPassThroughSwConnector
                    && IsDelegationToInnerSwcPort((IDelegationSwConnector) conn, swcPrototype, port, out aPort))
                {
                    // For a delegation, aPort is the outer port of the composition that the inner
                    // port is delegated to.
                    if (replacedConnector != null && !replacedConnector.IsDeleted)
                    {
                        RemovePortOrReduceInterface(swa, portPath, replacedConnector, replacedSwcPrototype, port, replacedPort, dataElements.Keys, out _, ref remove);
                        if (remove && parentComposition != null)
                        {
                            parentComposition.Connectors.Remove(replacedConnector);
                        }
                    }
                    // portPath is shortened in place so that it addresses the composition
                    // prototype that owns aPort. It is restored at the end because the caller
                    // still uses the same list.
                    portPath.RemoveAt(portPath.Count - 1);
                    IPortPrototype replacedPPort = ReplacedPorts.Get(swa, portPath, aPort);
                    // At root level the replaced outer port is removed from the root composition;
                    // otherwise the removal continues one level up through aPort.
                    if (swcCompositionPrototype == null)
                    {
                        if (replacedPPort != null && parentComposition != null)
                        {
                            parentComposition.Ports.Remove(replacedPPort);
                        }
                    }
                    else
                    {
                        var varParaIfMapping = conn.MappingRef.ValueAs<IPortInterfaceMapping>() as IVariableAndParameterInterfaceMapping;
                        IDictionary<string, Tuple<string, ISet<IDataMapping>>> newDataElements = ApplyPortInterfaceMapping(varParaIfMapping, port, aPort, dataElements);
                        // The recursion receives the current remove flag and the data elements
                        // mapped to the names used on aPort.
                        RemoveConnectionUpToAssembly(swa, portPath, aPort, newDataElements, remove);
                    }
                    portPath.Add(swcPrototype);
                }
            }
        }
    }
}
