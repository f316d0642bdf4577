using System;
using System.Collections.Generic;
using System.Linq;
using Arc = torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition;
using Sf = torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.Fibex.FibexCore;
using St = torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate;
using St4mpa = torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.Fibex.Fibex4Multiplatform;
using Stnm = torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.NetworkManagement;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.DomainModel.EntityFoundation.Core;
using torneTec.SystemDesk.Components.SystemExtract.Internal;
using torneTec.SystemDesk.Components.SystemExtract.Messages;

namespace torneTec.SystemDesk.Components.SystemExtract
{

    /// <summary>
    /// Enables the export of FIBEX, System Signals, System Constraints, Topography and Software Artifacts for an AUTOSAR System Extract.
    /// </summary>
    public partial class SystemExtractExporter
    {
        /// <summary>
        /// Removes fibex elements from the copied system, that are not necessary for the export.
        /// </summary>
        /// <param name="ecusToExport">Ecus to export</param>
        /// <param name="ecusNotToExport">Ecus not to export</param>
        /// <remarks>
        /// All fibex elements, that reference elements not contained in the export list of ecus, as well as their fibex connections and
        /// ports are removed.
        /// Instead fibex elements that are not contained in the export list of ecus, but reference fibex elements of the export list,
        /// are kept so that no references are invalid.
        /// </remarks>
        private void RemoveFibexElements(IList<Sf.IEcuInstance> ecusToExport, IList<Sf.IEcuInstance> ecusNotToExport)
        {
            // Seeded with the ECUs to export. Elements in this set are kept unchanged by the
            // second pass, even when they are also in alien.
            HashSet<Sf.IFibexElement> needed = new HashSet<Sf.IFibexElement>(ecusToExport);
            // Adds an element to needed but skips null targets, so the broken references left by
            // removed triggerings never reach the set.
            Action<Sf.IFibexElement> embrace = elem =>
              {
                  if (elem != null)
                  {
                      needed.Add(elem);
                  }
              };

            // Starts with the ECUs not to export. Clusters whose channels were all removed are
            // added to it, and the second pass deletes their entries.
            HashSet<Sf.IFibexElement> alien = new HashSet<Sf.IFibexElement>(ecusNotToExport);

            // Clone protocols of the kept cluster copies. Gateway and NM config copies merge them
            // later, so their references can resolve to the cloned cluster contents.
            IList<ICloneProtocol> supplements = new List<ICloneProtocol>();

            //for every connected FIBEX element
            foreach (var fibexElement in SysExtract.FibexElements)
            {
                // currently only communication.Cluster has to be removed, because they aren't used by any other element inside the Fibex Package like Gateway 
                var cluster = fibexElement.FibexElementRef.Value as Sf.ICommunicationCluster;
                // Only communication clusters are copied and trimmed in this pass. Every other
                // element type is left for the second pass.
                if (cluster == null)
                    continue;

                // Filled by DeepCopyForSystemExtract. It maps original elements to their clones.
                ICloneProtocol supplement = null;
                // if the plattform element contains at least one pdu connections that connect a port of a ecu to be exported, 
                // deep copy it and keep it for the export, else remove it from the System Extract
                Sf.ICommunicationCluster needCluster = cluster.DeepCopyForSystemExtract<Sf.ICommunicationCluster>(ref supplement);

                // After a deep copy, the cloning will not resolve instanceRefs to the cloned element
                // so they would just reference the original element
                // An instance ref in the clone is sometimes used to navigate, e.g. when querying the clone of associated mappings,
                // and may thus lead to a failing GetUsages call. To avoid this, all unresolved instance refs will
                // be forced to refer to the clone or the original, if there is no clone - 
                // see BSWS-119652 for details about this feature.
                supplement.ForceUnresolvedORefsToCloneOrOriginal();

                // New elements need unique names within the Container
                SetUniqueName(needCluster);

                // keep track of whether any channel of this cluster remains
                bool anyChannelKept = false;
                // keep track of whether any channel of this cluster was removed
                bool anyChannelRemoved = false;

                // We collect all elements to examine first, because we are going to delete them
                // and looping over a changing list is not commendable
                IList<Sf.IPhysicalChannel> physChannels = needCluster.GetPhysicalChannels<Sf.IPhysicalChannel>().ToArray();

                #region examinate PhysicalChannel

                // physChannels is a snapshot array, so removing channels from the copied cluster
                // inside this loop does not change the sequence being iterated.
                foreach (var physChannel in physChannels)
                {
                    // go through physical channels if the physical channel connects to an ECU which is not to be exported delete it from the exported 
                    // needCluster
                    if (TryRemoveCommPortsAndChannel(physChannel, ecusToExport))
                    {
                        // At least one channel of this cluster was removed.
                        anyChannelRemoved = true;
                        // A removed channel has no triggerings left to inspect.
                        continue;
                    }

                    // At least one channel of this cluster stays, so the cluster copy is kept even
                    // if other channels were removed.
                    anyChannelKept = true;

                    //go through the signal triggerings
                    foreach (Sf.IISignalTriggering signalTriggering in physChannel.ISignalTriggerings.ToArray())
                    {
                        // if the signal triggering is to be deleted as well, go on
                        if (TryRemoveCommPortsAndTriggering(signalTriggering, signalTriggering.ISignalPortRefs, ecusToExport, embrace))
                        {
                            // The triggering was removed, so its signal does not need to be marked
                            // as needed.
                            continue;
                        }

                        //check if its signal is mapped, and thus has to be kept (reason is that the bus is needed again because 
                        //after the deepcopy it is deleted from the original other exported ecu).
                        var signalGroup = signalTriggering.ISignalGroupRef.Value;
                        // The signal group and all the signals it refers to are kept together, so
                        // the group's references stay valid.
                        if (signalGroup != null)
                        {
                            needed.Add(signalGroup);
                            needed.UnionWith(signalGroup.ISignalRefs);
                        }
                        // A null signal reference is ignored by embrace.
                        embrace(signalTriggering.ISignalRef.Value);
                    }

                    // go through the Pdu Triggerings
                    // if its Pdu is mapped, the triggering is not to be deleted (reason again: deepcopy)
                    // delete it otherwise and the ECU Ids
                    foreach (var pduTriggering in physChannel.PduTriggerings.ToArray())
                    {
                        // Same pattern as for the signal triggerings: remove the triggering if its
                        // ports do not serve exported ECUs, otherwise keep its PDU.
                        if (TryRemoveCommPortsAndTriggering(pduTriggering, pduTriggering.IPduPortRefs, ecusToExport, embrace))
                        {
                            continue;
                        }

                        // The PDU of a remaining triggering must survive the second pass, which
                        // otherwise deletes unneeded PDUs.
                        embrace(pduTriggering.IPduRef.Value);
                    }

                    // go through the Frame Triggerings
                    // if its Pdu is mapped, the triggering is not to be deleted (reason again: deepcopy)
                    // delete it otherwise and the ECU Ids
                    foreach (var frameTriggering in physChannel.FrameTriggerings.ToArray())
                    {
                        // Same pattern for frames: remove the triggering or keep its frame.
                        if (TryRemoveCommPortsAndTriggering(frameTriggering, frameTriggering.FramePortRefs, ecusToExport, embrace))
                        {
                            continue;
                        }

                        // The frame of a remaining triggering must survive the second pass.
                        embrace(frameTriggering.FrameRef.Value);
                    }
                }
                #endregion

                //now we are done with the channels 

                //if every channel was removed, remove the connected bus completely
                //remaining references are checked now in the next step

                if (!anyChannelRemoved || anyChannelKept)
                {
                    // The entry now points to the trimmed copy instead of the original cluster. A
                    // cluster without channels keeps its copy too, because anyChannelRemoved stays false.
                    fibexElement.FibexElementRef.TrySet(needCluster);
                    // Only the protocols of kept copies are collected for merging into later
                    // gateway and NM config copies.
                    supplements.Add(supplement);
                }
                else
                {
                    // Every channel was removed, so the copy is discarded. Adding the original to
                    // alien makes the second pass delete its entry.
                    needCluster.Delete();
                    // The original is added, not the copy, because the entry still references the
                    // original.
                    alien.Add(cluster);
                }
            }



            // check relationships, e.g. gateways - which connect an ecu instance and a connector
            foreach (var fibExElm in SysExtract.FibexElements.ToArray())
            {
                // Iterates a snapshot array because entries are deleted in this loop.
                var element = fibExElm.FibexElementRef.Value;

                // Needed elements are never deleted or copied here. This takes priority over
                // alien, which also holds the ECUs to export.
                if (needed.Contains(element))
                    continue;

                // ECUs not to export, and clusters with no remaining channel.
                if (alien.Contains(element))
                {
                    fibExElm.Delete();
                    continue;
                }

                // A gateway survives only if its ECU is exported. A null ECU reference deletes the
                // gateway.
                if (element is St4mpa.IGateway)
                {
                    St4mpa.IGateway gateway = (St4mpa.IGateway)element;
                    if (gateway.EcuRef.Value == null || !ecusToExport.Contains(gateway.EcuRef.Value))
                        fibExElm.Delete();
                    else
                    {
                        // ok, we need to provide a copy and possibly pdu and signal triggerings
                        ICloneProtocol supplement = null;
                        // The gateway is copied rather than kept as the original, matching how the
                        // clusters were handled.
                        St4mpa.IGateway newGateway =
                            gateway.DeepCopyForSystemExtract(ref supplement);

                        // New elements need unique names within the Container
                        SetUniqueName(newGateway);

                        // Set is used here, whereas the cluster pass used TrySet.
                        fibExElm.FibexElementRef.Set(newGateway);

                        // transfer all added clone protocol entries to the clone protocol of this object
                        foreach (var otherSupplement in supplements)
                        {
                            foreach (var originalClone in otherSupplement.Keys)
                            {
                                // Later protocols overwrite earlier ones for the same key. Each
                                // key comes from a single cluster copy, so this only matters if
                                // two protocols share a key.
                                supplement[originalClone] = otherSupplement[originalClone];
                            }
                        }

                        // After a deep copy, the cloning will not resolve instanceRefs to the cloned element
                        // so they would just reference the original element
                        // An instance ref in the clone is sometimes used to navigate, e.g. when querying the clone of associated mappings,
                        // and may thus lead to a failing GetUsages call. To avoid this, all unresolved instance refs will
                        // be forced to refer to the clone or the original, if there is no clone - 
                        // see BSWS-119652 for details about this feature.
                        supplement.ForceUnresolvedORefsToCloneOrOriginal();
                    }
                }
                else if (element is Stnm.INmConfig)
                {
                    // NM configs are always copied here, whatever ECUs they reference. They are
                    // then pruned to the exported ECUs.
                    var oldNmConfig = element as Stnm.INmConfig;
                    // Filled by DeepCopyForSystemExtract.
                    var supplement = default(ICloneProtocol);
                    // Copying the NM config follows the same pattern as copying a gateway.
                    var newNmConfig = oldNmConfig.DeepCopyForSystemExtract(ref supplement);

                    // The copy needs a unique name within the container.
                    SetUniqueName(newNmConfig);

                    // The entry now points to the copy instead of the original NM config.
                    fibExElm.FibexElementRef.Set(newNmConfig);

                    // transfer all added clone protocol entries to the clone protocol of this object
                    foreach (var otherSupplement in supplements)
                    {
                        foreach (var originalClone in otherSupplement.Keys)
                        {
                            // Same merge of the clone protocols as for gateways.
                            supplement[originalClone] = otherSupplement[originalClone];
                        }
                    }

                    // After a deep copy, the cloning will not resolve instanceRefs to the cloned element
                    // so they would just reference the original element
                    // An instance ref in the clone is sometimes used to navigate, e.g. when querying the clone of associated mappings,
                    // and may thus lead to a failing GetUsages call. To avoid this, all unresolved instance refs will
                    // be forced to refer to the clone or the original, if there is no clone - 
                    // see BSWS-119652 for details about this feature.
                    supplement.ForceUnresolvedORefsToCloneOrOriginal();

                    // NM config leases ECU from System Templates, so that has to be cleared here
                    RemoveNmEcusThatAreNotToBeExported(ecusNotToExport, newNmConfig);

                }
                else if (element is Sf.IFrame || element is Sf.I_Pdu || element is Sf.IISignal || element is Sf.IISignalGroup)
                {
                    // This check always succeeds because needed elements were skipped above. So
                    // every frame, PDU, signal or signal group not kept by a remaining triggering
                    // is deleted.
                    if (!needed.Contains(element))
                        fibExElm.Delete();
                }
            }
        }

        /// <summary>
        /// Removes each NM interface ECU that references a non-exported ECU, along with the NM
        /// nodes in any cluster that point to it. Entries with a null ECU reference are kept.
        /// </summary>
        private static void RemoveNmEcusThatAreNotToBeExported(IList<Sf.IEcuInstance> ecusToNotExport, Stnm.INmConfig nmConfig)
        {
            // Iterates a snapshot array because matching entries are deleted.
            foreach (var nmIfEcu in nmConfig.NmIfEcus.ToArray())
            {
                // The ECU referenced by this NM interface entry. A null value is kept by the check
                // below.
                var ecu = nmIfEcu.EcuInstanceRef.Value;
                // Only ECUs explicitly listed as not to export are removed. ECUs in neither list
                // stay.
                if (ecu != null && ecusToNotExport.Contains(ecu))
                {
                    // The nodes are deleted before their NM interface ECU, while node.NmIfEcuRef
                    // can still be compared to it.
                    foreach (var cluster in nmConfig.NmClusters)
                    {
                        // Snapshot array, because nodes are deleted while iterating.
                        foreach (var node in cluster.NmNodes.ToArray())
                        {
                            // Only nodes whose NM interface ECU reference matches this entry are
                            // deleted.
                            if (node.NmIfEcuRef.Value == nmIfEcu)
                                node.Delete();
                        }
                    }

                    // All nodes that pointed to this entry have already been removed.
                    nmIfEcu.Delete();
                }
            }


        }

        /// <summary>
        /// Try to remove the channels and related ports, that are connected to unwanted ecus.
        /// </summary>
        /// <param name="channel">The channel to check for.</param>
        /// <param name="ecusToExport">The ecus, the channel should connect in order to be saved.</param>
        /// <returns><b>true</b> if the channel was removed, otherwise <b>false</b>.</returns>
        private bool TryRemoveCommPortsAndChannel(Sf.IPhysicalChannel channel, IList<Sf.IEcuInstance> ecusToExport)
        {
            // Set when at least one connector was deleted.
            bool mustGo = false;
            // Set when at least one connector belongs to an exported ECU.
            bool isImportant = false;

            //go through the connectors 
            foreach (var conn in channel.CommConnectors.ToArray())
            {
                // A connector with a null target is deleted like one belonging to a non-exported
                // ECU.
                var connEntity = conn.CommunicationConnectorRef.Value;
                //if the ecus wanted (given by ecusToExport) are not connect by this channel, 
                if (connEntity == null || !ecusToExport.Contains(connEntity.Owner))
                {
                    //delete them
                    conn.Delete();
                    //and indicate that the phys channel must be deleted as well
                    mustGo = true;
                }
                else
                {
                    //indicate that at least one connector must not be deleted, and thus the ecu
                    isImportant = true;
                }
            }

            // The channel is deleted only if some connector was removed and none remains. A
            // channel with no connectors at all is kept and returns false.
            if (mustGo && !isImportant)
            {
                //no connecote wanted -> delete the now senseless physChannel
                channel.Delete();
                // The caller then counts the channel as removed and skips its triggerings.
                return true;
            }

            // Unwanted connectors may still have been deleted even though the channel stays.
            return false;
        }

        /// <summary>
        /// Try to remove the port references of a triggering, that belong to unwanted ecus, and the triggering itself.
        /// </summary>
        /// <param name="triggering">The triggering to check for.</param>
        /// <param name="portRefs">The port references of the triggering.</param>
        /// <param name="ecusToExport">The ecus, the ports should belong to in order to be saved.</param>
        /// <param name="embrace">Marks the ecus of the remaining ports as needed.</param>
        /// <returns><b>true</b> if the triggering was removed, otherwise <b>false</b>.</returns>
        private bool TryRemoveCommPortsAndTriggering(IBaseElement triggering, IList<Sf.ICommConnectorPort> portRefs, IList<Sf.IEcuInstance> ecusToExport, Action<Sf.IFibexElement> embrace)
        {
            // Set when at least one port reference was removed.
            bool mustGo = false;
            // Set when at least one port belongs to an exported ECU.
            bool isImportant = false;

            // Walks backwards by index, so unresolved references can be removed as well.
            for (int i = portRefs.Count - 1; i >= 0; i--)
            {
                // A port belongs to the ECU that owns its communication connector.
                var ecu = portRefs[i]?.Owner?.Owner as Sf.IEcuInstance;
                if (ecu == null || !ecusToExport.Contains(ecu))
                {
                    portRefs.RemoveAt(i);
                    mustGo = true;
                }
                else
                {
                    embrace(ecu);
                    isImportant = true;
                }
            }

            // Like the channel, the triggering goes only if some port was removed and none remains.
            if (mustGo && !isImportant)
            {
                triggering.Delete();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Categorizes SW components and software components to be exported or not according to their mappings.
        /// </summary>
        /// <param name="ecusToExport">Ecu instances to export</param>
        /// <param name="ecusNotToExport">Ecu instances that should not be exported</param>
        /// <remarks>
        /// No export specific data is removed so far.
        /// </remarks>
        private void CategorizeMappedSwcs(IList<Sf.IEcuInstance> ecusToExport, IList<Sf.IEcuInstance> ecusNotToExport)
        {
            // All four sets are recreated on every call, so results from an earlier run are
            // discarded.
            SwasToExport = new HashSet<St.IRootSwCompositionPrototype>();
            SwasNotToExport = new HashSet<St.IRootSwCompositionPrototype>();
            SwcsToExport = new SwaSwcPathSet<Arc.ISwComponentPrototype>();
            SwcsNotToExport = new SwaSwcPathSet<Arc.ISwComponentPrototype>();

            // For each SwcToEcuMapping
            // A) check validity of references (warnings if error found and skips this mapping)
            // B) collect swa and swcs
            foreach (var ma in Sys.Mappings)
            {
                // as usual collect all items to iterate before altering the collections, otherwise exception  
                foreach (var item in ma.SwMappings.ToArray())
                {
                    // A mapping whose ECU reference is missing or deleted is skipped.
                    if (WarningHelper.TargetIsMissingOrDeleted(Sys, item, item.EcuInstanceRef))
                        continue;
                    // The ECU this mapping points to.
                    var ecu = item.EcuInstanceRef.Value;
                    // check what to do in the different scenarios
                    // ecu is null it seems we cannot handle this at all 
                    var SWAssemblies = ecusToExport.Contains(ecu) ? SwasToExport : (ecusNotToExport.Contains(ecu) ? SwasNotToExport : null);
                    // The same ECU decides both the assembly set and the component set.
                    var SWComponents = ecusToExport.Contains(ecu) ? SwcsToExport : (ecusNotToExport.Contains(ecu) ? SwcsNotToExport : null);
                    // The ECU is in neither list. A warning is issued and the mapping is skipped.
                    if (SWAssemblies == null || SWComponents == null)
                    {
                        // possible because EcuInstanceRef is optional -> refers to BSWS-50163
                        RawMessage msg = SystemExtractMessages.SystemExtractWarningMessage(item,
                            item.EcuInstanceRef.GetGuiPropertyName,
                            Properties.Resources.SwcToEcuMappingWithEcuNotInFibexElementsMsg);
                        // The warning is submitted against the system. Processing continues with
                        // the next mapping.
                        WarningHelper.ShowWarning(Sys, msg.Submit());
                        // Skips to the next mapping.
                        continue;
                    }
                    // Counts component references in the order they are visited. The count goes up
                    // even for skipped references, so the index in a warning matches the position
                    // in the list.
                    int i = 0; // just used for generation of error message.
                    // collect all possible Swas and SwComponents as baseline for the following project extract xml
                    foreach (var componentIref in item.ComponentIrefs.ToArray())
                    {
                        // For example, the third reference produces "<property name>[2].".
                        var originPath = $"{item.ComponentIrefs.GetGuiPropertyName}[{i++}].";

                        // A reference is added only if its composition, its context path and its
                        // target component all resolve.
                        if (WarningHelper.TargetIsMissingOrDeleted(Sys, item, originPath, componentIref.ContextCompositionRef) ||
                            WarningHelper.TargetsAreMissingOrDeleted(Sys, item, originPath, componentIref.ContextComponentRef) ||
                            WarningHelper.TargetIsMissingOrDeleted(Sys, item, originPath, componentIref.TargetComponentRef))
                        {
                            // Skips only this component reference. The rest of the mapping is
                            // still processed.
                            continue;
                        }

                        // The component is added under its full context path, so the same
                        // prototype used in different contexts can be told apart. SWAssemblies is
                        // chosen above but nothing is ever added to it.
                        SWComponents.Add(componentIref.ContextCompositionRef.Value, componentIref.ContextComponentRef.ToList(), componentIref.TargetComponentRef.Value);
                    }
                }
            }
        }
    }
}
