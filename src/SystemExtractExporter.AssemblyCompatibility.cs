/*
 * Walks the composition tree of an extracted software alongside its replaced copy and removes
 * assembly connectors whose sender-receiver interfaces no longer fit after reduction. For each
 * removed connector, both original ports are registered through
 * AddOrUpdateToBeReroutedDataElements with their counterpart's port, path and a dictionary of data
 * element names, keyed by the counterpart's names. The recursion shares the caller's swcPath list:
 * it appends each child before descending and removes it afterwards. UpdateCurrentDataElements
 * prunes such a name dictionary against a port's current interface and fills the remaining entries
 * with the port's data mappings.
 */
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.DataMapping;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.PortInterface;
using torneTec.SystemDesk.Components.SystemExtract.Internal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.SystemDesk.Components.SystemExtract
{
    public partial class SystemExtractExporter
    {
        #region Assembly concatenation

        /// <summary>
        /// Removes assembly connectors of the extracted software whose port interfaces are not compatible with the
        /// original ones and reroutes their data elements to the original ports. Nested compositions are processed recursively.
        /// </summary>
        private void CheckAssemblyCompatibility(IRootSwCompositionPrototype swa, IList<ISwComponentPrototype> swcPath)
        {
            // The last entry of swcPath is the composition prototype under examination; an empty
            // path stands for the root composition of swa.
            ISwComponentPrototype? lastSwcPrototype = (swcPath.Count > 0) ? swcPath[swcPath.Count - 1] : null;

            // The cast relies on the prototype being typed by a composition, which holds for
            // recursive calls because only composition-typed children are appended to swcPath.
            var swComponentType = (lastSwcPrototype != null)
                ? (ICompositionSwComponentType)lastSwcPrototype.TypeTref.Value
                : swa.SoftwareCompositionTref.Value; // Root composition prototype

            if (swComponentType == null)
            {
                return;
            }


            // The counterpart prototype is looked up by the parent path (all entries but the last)
            // plus the prototype itself; at the root there is nothing to look up.
            var prefix = (swcPath.Count > 0) ? swcPath.Take(swcPath.Count - 1).ToList() : null;
            var replacedLastSwcPrototype = (prefix != null) ? ReplacedSwcPrototypes.Get(swa, prefix, lastSwcPrototype)
                                                            : null;
            var replacedSwComponentType = (lastSwcPrototype == null)
                ? ReplacedRootPrototypes[swa].SoftwareCompositionTref.Value
                : (replacedLastSwcPrototype != null) ? replacedLastSwcPrototype.TypeTref.ValueAs<ICompositionSwComponentType>()
                                                     : null;

            // Returning here also skips the recursion, so no nested composition below a missing or
            // deleted counterpart is processed.
            if (replacedSwComponentType == null || replacedSwComponentType.IsDeleted)
            {
                return;  // Software cannot be complete
            }



            foreach (var conn in swComponentType.Connectors.OfType<IAssemblySwConnector>()
                                                            .Where(conn => conn != null))
            {
                // Connectors are looked up with the full path, including the current prototype,
                // since they belong to the composition it types.
                var replacedConn = this.ReplacedConnectors.Get(swa, swcPath, conn) as IAssemblySwConnector;

                if (replacedConn == null || replacedConn.IsDeleted)
                {
                    // Replaced connector could no longer exist because it was "flattened" already,
                    // removed during SWA assembling.
                    continue;
                }

                // The replaced connector's ports give the current, possibly reduced interfaces,
                // while conn gives the original ones used for the mapping and the rerouting.
                var srcIref = replacedConn.ProviderIref.Value;
                var snkIref = replacedConn.RequesterIref.Value;

                if (srcIref == null || snkIref == null)
                {
                    continue;
                }

                var source = srcIref.TargetPPortRef.Value;
                var sink = snkIref.TargetRPortRef.Value;

                if (source == null || sink == null)
                {
                    continue;
                }


                var srcInterface = source.GetInterface();
                var snkInterface = sink.GetInterface();

                // Only sender-receiver pairs are checked; connectors between other interface kinds
                // are left in place.
                if (srcInterface != null && snkInterface != null
                    && (srcInterface is ISenderReceiverInterface)
                    && (snkInterface is ISenderReceiverInterface))
                {
                    var srcIntf = srcInterface as ISenderReceiverInterface;
                    var snkIntf = snkInterface as ISenderReceiverInterface;

                    var origSrcIref = conn.ProviderIref.Value;
                    var origSnkIref = conn.RequesterIref.Value;
                    var origSrc = origSrcIref.TargetPPortRef.Value;
                    var origSnk = origSnkIref.TargetRPortRef.Value;

                    if (origSrc != null && origSnk != null)
                    {

                        var origSrcIntf = origSrc.GetInterface() as ISenderReceiverInterface;
                        var origSnkIntf = origSnk.GetInterface() as ISenderReceiverInterface;

                        if (!IsAssemblyCompatible(replacedConn, origSrcIntf, origSnkIntf, srcIntf, snkIntf))
                        {
                            // Each entry maps a data element name to a tuple of the counterpart's
                            // element name and a set that later collects data mappings.
                            Dictionary<string, Tuple<string, ISet<IDataMapping>?>> rDEs = new Dictionary<string, Tuple<string, ISet<IDataMapping>?>>();
                            Dictionary<string, Tuple<string, ISet<IDataMapping>?>> pDEs = new Dictionary<string, Tuple<string, ISet<IDataMapping>?>>();
                            // The context components are the child prototypes the connector joins
                            // inside the current composition.
                            var srcCtx = origSrcIref.ContextComponentRef.Value;
                            var snkCtx = origSnkIref.ContextComponentRef.Value;

                            if (srcCtx != null && snkCtx != null)
                            {
                                // These are fresh lists, so the later add and remove on swcPath
                                // during recursion does not change the paths stored for rerouting.
                                var newSrcPath = new List<ISwComponentPrototype>(swcPath) { srcCtx };
                                var newSnkPath = new List<ISwComponentPrototype>(swcPath) { snkCtx };
                                var mapping = replacedConn.MappingRef.Value as IVariableAndParameterInterfaceMapping;


                                // Without a mapping, rDEs gets every sink name and pDEs only the
                                // source names the sink also has; for example sink {A, B} and
                                // source {A, C} give rDEs {A→A, B→B} and pDEs {A→A}.
                                if (mapping == null)
                                {
                                    // Data element names are identical if they are taken from a common VariableAndParameterInterface
                                    var snkDataElementNames = snkIntf.DataElements.Select(elem => elem.ShortName.Value).ToList();
                                    var srcDataElementNames = srcIntf.DataElements.Select(elem => elem.ShortName.Value).Where(snkDataElementNames.Contains).ToList();

                                    // Map sink data element name to a tuple of the same name, data mapping
                                    rDEs = snkDataElementNames.ToDictionary(name => name, name => new Tuple<string, ISet<IDataMapping>?>(name, new HashSet<IDataMapping>()));
                                    // Map common source data element name to a tuple of the same name, data mapping
                                    pDEs = srcDataElementNames.ToDictionary(name => name, name => new Tuple<string, ISet<IDataMapping>?>(name, new HashSet<IDataMapping>()));
                                }
                                else
                                {
                                    pDEs = new Dictionary<string, Tuple<string, ISet<IDataMapping>?>>();
                                    rDEs = new Dictionary<string, Tuple<string, ISet<IDataMapping>?>>();

                                    // The mapping is applied to the original interfaces; a pair
                                    // from source X to sink Y yields rDEs {X→Y} and pDEs {Y→X},
                                    // and Dictionary.Add throws if the same name comes up twice.
                                    ApplyPortInterfaceMapping(mapping, origSrcIntf, origSnkIntf, null, (from, to) =>
                                    {
                                        rDEs.Add(from, new Tuple<string, ISet<IDataMapping>?>(to, new HashSet<IDataMapping>()));
                                        pDEs.Add(to, new Tuple<string, ISet<IDataMapping>?>(from, new HashSet<IDataMapping>()));
                                    });
                                }


                                // Each original port is registered with the path and port of its
                                // counterpart, which is delegated with the dictionary, so each is
                                // keyed by its counterpart's names. The source gets the sink path
                                // and pDEs; the sink gets the source path and rDEs.
                                this.AddOrUpdateToBeReroutedDataElements(origSrc, newSnkPath, origSnk, pDEs);
                                this.AddOrUpdateToBeReroutedDataElements(origSnk, newSrcPath, origSrc, rDEs);

                                // The connector is removed from the replaced composition only
                                // after both ports are registered, so a later pass finds it
                                // deleted or gone and skips it.
                                replacedSwComponentType.Connectors.Remove(replacedConn);
                            }
                        }

                    }
                }

            }

            // Atomic children are not descended into because assembly connectors live in
            // compositions only.
            var swcPrototypes = swComponentType.Components.Where(swc => swc.TypeTref.Value is ICompositionSwComponentType);

            // Process recursively
            foreach (var swcPrototype in swcPrototypes)
            {
                // Appending and later removing the child restores swcPath, so each sibling starts
                // from the same path.
                swcPath.Add(swcPrototype);

                this.CheckAssemblyCompatibility(swa, swcPath);

                swcPath.RemoveAt(swcPath.Count - 1);
            }
        }


        /// <summary>
        /// Checks whether the possibly reduced interfaces of an assembly connector still fit: every data element of the
        /// requester side must have its provider, by name or through the connector's interface mapping. The mapping
        /// refers to the data elements of the original interfaces, so it is applied to those and matched by name.
        /// </summary>
        private bool IsAssemblyCompatible(IAssemblySwConnector replacedConn,
                                          ISenderReceiverInterface origSrcIntf,
                                          ISenderReceiverInterface origSnkIntf,
                                          ISenderReceiverInterface srcIntf,
                                          ISenderReceiverInterface snkIntf)
        {
            // For example, source elements {A}, a mapping from A to B and sink elements {B} give
            // providedNames {A, B} and a compatible result; sink elements {B, C} would not be
            // compatible.
            var srcNames = new HashSet<string>(srcIntf.DataElements.Select(elem => elem.ShortName.Value));
            var providedNames = new HashSet<string>(srcNames);
            var mapping = replacedConn.MappingRef.Value as IVariableAndParameterInterfaceMapping;
            // A missing or deleted mapping, or missing original interfaces, leaves only plain name
            // matches.
            if (mapping != null && !mapping.IsDeleted && origSrcIntf != null && origSnkIntf != null)
            {
                // A provided element reaches the requester under the name it is mapped to.
                ApplyPortInterfaceMapping(mapping, origSrcIntf, origSnkIntf, null, (from, to) =>
                {
                    if (srcNames.Contains(from))
                    {
                        providedNames.Add(to);
                    }
                });
            }

            // A sink interface without data elements is always compatible.
            return snkIntf.DataElements.All(elem => providedNames.Contains(elem.ShortName.Value));
        }


        /// <summary>
        /// Drops entries whose keys are no longer data element names of the port's sender-receiver
        /// interface, then adds each data mapping registered for the port to the set of the entry
        /// named by its data element.
        /// </summary>
        private void UpdateCurrentDataElements(IDictionary<string, Tuple<string, ISet<IDataMapping>>?> currentDataElements,
                                       IRootSwCompositionPrototype swa, IList<ISwComponentPrototype> portPath, IPortPrototype port)
        {
            // Pruning is skipped for an empty dictionary, a missing or deleted interface, or a non
            // sender-receiver interface; the mappings are still attached afterwards.
            if (currentDataElements.Count > 0)
            {
                var interfaceDescriptor = port.GetInterfaceDescriptor();

                if (!WarningHelper.TargetIsMissingOrDeleted(this.Sys, port, interfaceDescriptor, null))
                {
                    if (interfaceDescriptor.GetValue is ISenderReceiverInterface srif)
                    {
                        var deKeys = srif.DataElements.Select(elem => elem.ShortName.Value);

                        // Remove data mappings for non-existing data element names
                        var toBeRemovedKeys = currentDataElements.Keys.Except(deKeys).ToList();

                        foreach (var key in toBeRemovedKeys)
                        {
                            currentDataElements.Remove(key);
                        }
                    }

                }

            }

            // Without registered mappings the dictionary stays as pruned, with its sets unchanged.
            var dataMappings = DataMappings.Get(swa, portPath, port);

            if (dataMappings == null)
            {
                return;
            }

            foreach (var mapping in dataMappings)
            {
                var dataElementRef = mapping.GetDataElementRefDescriptor().Value;

                if (dataElementRef != null && dataElementRef.TargetDataPrototypeRef.Value != null)
                {
                    var dataElemName = dataElementRef.TargetDataPrototypeRef.Value.ShortName.Value;

                    // Mappings for names not in the dictionary, or for entries whose set is null,
                    // are dropped.
                    if (currentDataElements.ContainsKey(dataElemName) && currentDataElements[dataElemName].Item2 != null)
                    {
                        currentDataElements[dataElemName].Item2.Add(mapping);
                    }
                }
            }
        }

        #endregion
    }
}
