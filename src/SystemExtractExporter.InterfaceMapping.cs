/*
 * Works out which sender-receiver data elements travel over a connector and under which names they
 * arrive at the other end. GetUsedDataElements and the dictionary-returning
 * ApplyPortInterfaceMapping both go through the port overload, which resolves each port's
 * interface and hands both interfaces to the interface overload. That overload reports each
 * source-to-target name pair through a callback. The dictionaries key a data element name to a
 * tuple of a string and a set of data mappings. AddOrUpdateToBeReroutedDataElements merges such
 * dictionaries into ToBeReroutedDataElements, keyed by path, target port and port, while
 * ReduceInterface copies an interface and drops chosen elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.SystemDesk.Components.SystemExtract.Internal;
using torneTec.SystemDesk.DomainModel.AUTOSAR.GenericStructure.GeneralTemplateClasses;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Datatype;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.PortInterface;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.DataMapping;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.SystemMapping;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.SystemMapping.EcuResource;
using torneTec.SystemDesk.DomainModel.EntityFoundation.Core;
using torneTec.SystemDesk.DomainModel.EntityFoundation.EntityDescriptors;

namespace torneTec.SystemDesk.Components.SystemExtract;

public partial class SystemExtractExporter
{
    // found usages of data element in interface of p/p for port `srcPort` connected by first connector
    // as well as those related to the connection of port `targetPort` transVia `transTargetPort` by first connector
    private ISet<string> GetUsedDataElements(ISwConnector connector, IPortPrototype srcPort, IPortPrototype transSrcPort, IPortPrototype targetPort, IPortPrototype transTargetPort)
    {
        // When transSrcPort or transTargetPort is given, it replaces the plain port for finding
        // the interface, but the missing-or-deleted checks below are still made against the plain
        // ports.
        IPortPrototype srcPortPrototype = transSrcPort ?? srcPort;
        IPortPrototype targetPortPrototype = (transTargetPort ?? targetPort);
        HashSet<string> usedDEs = new HashSet<string>();
        IARPropertyDescriptor srcInterfaceDescriptor = srcPortPrototype.GetInterfaceDescriptor();
        IARPropertyDescriptor targetInterfaceDescriptor = targetPortPrototype.GetInterfaceDescriptor();
        // The `as` casts give null for interfaces that are not sender-receiver, and such a
        // connection yields an empty set.
        ISenderReceiverInterface? srcInterface = srcInterfaceDescriptor.GetValue as ISenderReceiverInterface;
        ISenderReceiverInterface? targetInterface = targetInterfaceDescriptor.GetValue as ISenderReceiverInterface;
        if (WarningHelper.TargetIsMissingOrDeleted(Sys, srcPort, srcInterfaceDescriptor) ||
            WarningHelper.TargetIsMissingOrDeleted(Sys, targetPort, targetInterfaceDescriptor) ||
            srcInterface == null || targetInterface == null)
        {
            // An unresolved, deleted or non-sender-receiver interface on either side ends here
            // with no elements.
            return usedDEs;
        }
        // A missing reference or a mapping of another kind leaves this null, which is handled as
        // if there were no mapping.
        IVariableAndParameterInterfaceMapping? mapping = connector.MappingRef.ValueAs<IPortInterfaceMapping>() as IVariableAndParameterInterfaceMapping;
        if (mapping == null || mapping.IsDeleted)
        {
            // if there is no interface mapping, data element must have same name in identical, connected interfaces (use target interface data elements because they may be adapted for ports connected via)
            foreach (var sdeProto in targetInterface.DataElements)
            {
                // With no mapping the set holds target-side names, and duplicates collapse in the
                // HashSet.
                usedDEs.Add(sdeProto.ShortName.Value);
            }
        }
        else
        {
            // These name sets filter the reported pairs so that only names existing on both
            // resolved interfaces are counted.
            var sDEs = new HashSet<string>(srcInterface.DataElements.Select(elem => elem.ShortName.Value));
            var tDEs = new HashSet<string>(targetInterface.DataElements.Select(elem => elem.ShortName.Value));
            // The filter is null, so every pair found by the mapping reaches the callback; the
            // plain srcPort and targetPort are passed, so their interfaces are resolved again
            // there.
            ApplyPortInterfaceMapping(mapping, srcPort, targetPort, null,
                (string from, string to) =>
                {
                    // a data mapping contains pairs of data elements
                    // the pair is enough to show that the given data element (from the source port) is used at the transfer destination (target port)
                    if (sDEs.Contains(from) && tDEs.Contains(to))
                    {
                        // Example: the pair A to B, with A in the source and B in the target, adds
                        // "A". Here the set holds source-side names.
                        usedDEs.Add(from);
                    }
                });
        }
        return usedDEs;
    }

    private ISenderReceiverInterface ReduceInterface(ISenderReceiverInterface interf, Func<string, bool> removeDataElement)
    {
        // All removals act on the result of DeepCopyForSystemExtract, not on interf.
        var reducedInterface = interf.DeepCopyForSystemExtract();
        SetUniqueName(reducedInterface);
        // The loop runs over an array snapshot, so Remove inside it does not change the sequence
        // being enumerated.
        foreach (var deProto in reducedInterface.DataElements.ToArray())
        {
            // A predicate result of true drops the element; false keeps it.
            if (removeDataElement(deProto.ShortName.Value))
            {
                reducedInterface.DataElements.Remove(deProto);
            }
        }
        return reducedInterface;
    }

    private IDictionary<string, Tuple<string, ISet<IDataMapping>>> ApplyPortInterfaceMapping(IVariableAndParameterInterfaceMapping? mapping, IPortPrototype srcPort, IPortPrototype targetPort, IDictionary<string, Tuple<string, ISet<IDataMapping>>>? dataElements)
    {
        if (mapping == null || mapping.IsDeleted)
        {
            // Without a mapping, names stay as they are, but each tuple gets a new HashSet, so
            // later changes to the result's sets leave the input's sets untouched.
            return dataElements.Keys.ToDictionary(name => name, name => new Tuple<string, ISet<IDataMapping>>(dataElements[name].Item1, new HashSet<IDataMapping>(dataElements[name].Item2)));
        }
        IDictionary<string, Tuple<string, ISet<IDataMapping>>> newDataElements = new Dictionary<string, Tuple<string, ISet<IDataMapping>>>();
        // Passing the input keys as the filter means only names present in dataElements are
        // reported, so the dataElements[from] lookup below finds its entry.
        ApplyPortInterfaceMapping(mapping, srcPort, targetPort, dataElements.Keys,
            (string from, string to) =>
            {
                Tuple<string, ISet<IDataMapping>> fromDedm = dataElements[from];
                // Example: A to X and then B to X. The first call creates X with A's string and a
                // copy of A's set, and the second adds B's mappings to that set. X keeps A's
                // string.
                if (newDataElements.ContainsKey(to))
                {
                    newDataElements[to].Item2.UnionWith(fromDedm.Item2);
                }
                else
                {
                    // The set is copied so that a later UnionWith on this entry does not alter the
                    // input's set.
                    newDataElements.Add(to, new Tuple<string, ISet<IDataMapping>>(fromDedm.Item1, new HashSet<IDataMapping>(fromDedm.Item2)));
                }
            });
        return newDataElements;
    }

    private void ApplyPortInterfaceMapping(IVariableAndParameterInterfaceMapping? mapping, IPortPrototype srcPort, IPortPrototype targetPort, ICollection<string>? filterElements, Action<string, string> mapped)
    {
        // If either interface is missing or deleted, the method returns before the callback is
        // ever called.
        IARPropertyDescriptor srcInterfaceDescriptor = srcPort.GetInterfaceDescriptor();
        IARPropertyDescriptor targetInterfaceDescriptor = targetPort.GetInterfaceDescriptor();
        if (WarningHelper.TargetIsMissingOrDeleted(Sys, srcPort, srcInterfaceDescriptor) ||
            WarningHelper.TargetIsMissingOrDeleted(Sys, targetPort, targetInterfaceDescriptor))
        {
            return;
        }
        // If either interface is not sender-receiver, nothing is reported.
        if (srcInterfaceDescriptor.GetValue is ISenderReceiverInterface srcInterf &&
            targetInterfaceDescriptor.GetValue is ISenderReceiverInterface targetInterf)
        {
            ApplyPortInterfaceMapping(mapping, srcInterf, targetInterf, filterElements, mapped);
        }
    }

    private void ApplyPortInterfaceMapping(IVariableAndParameterInterfaceMapping? mapping, ISenderReceiverInterface srcInterf, ISenderReceiverInterface targetInterf, ICollection<string>? filterElements, Action<string, string> mapped)
    {
        // Identical interfaces need no translation: each data element is passed on under its own
        // name.
        if (srcInterf != null && srcInterf == targetInterf)
        {
            foreach (var name in srcInterf.DataElements.Select(elem => elem.ShortName.Value).Where(name => filterElements == null || filterElements.Contains(name)))
            {
                mapped(name, name);
            }
        }
        // For differing interfaces, the name pairs come only from the mapping's DataMappings.
        if (srcInterf != null && targetInterf != null && srcInterf != targetInterf)
        {
            var mappings = mapping.DataMappings;
            // The loop iterates a snapshot array of the data mappings.
            foreach (var dataPrototypeMapping in mapping.DataMappings.ToArray())
            {
                IVariableDataPrototype? firstDataPrototype = null;
                IVariableDataPrototype? secondDataPrototype = null;
                // A pair is skipped when either of its references is missing or deleted; the
                // property name prefix is passed through to WarningHelper.
                if (WarningHelper.TargetIsMissingOrDeleted(Sys, mapping,
                        mappings.GetGuiPropertyName + ".DataMapping.",
                        dataPrototypeMapping.FirstDataPrototypeRef)
                    || WarningHelper.TargetIsMissingOrDeleted(Sys, mapping,
                        mappings.GetGuiPropertyName + ".DataMapping.",
                        dataPrototypeMapping.SecondDataPrototypeRef))
                {
                    continue;
                }

                // Prototypes that are not variable data prototypes, or that have a null short
                // name, are skipped.
                firstDataPrototype = dataPrototypeMapping.FirstDataPrototypeRef.Value as IVariableDataPrototype;
                if (firstDataPrototype != null)
                {
                    secondDataPrototype = (dataPrototypeMapping.SecondDataPrototypeRef.Value as IVariableDataPrototype);
                    if (secondDataPrototype != null && firstDataPrototype.ShortName.Value != null && secondDataPrototype.ShortName.Value != null)
                    {
                        string firstName = firstDataPrototype.ShortName.Value;
                        string secondName = secondDataPrototype.ShortName.Value;
                        // A pair can be stored in either order, so it is first tried as
                        // first-to-second and then reversed. Example: pair (B, A) with A in the
                        // source and B in the target fails here and is then reported as (A, B).
                        if (srcInterf.DataElements.Contains(firstDataPrototype) && targetInterf.DataElements.Contains(secondDataPrototype))
                        {
                            if (filterElements == null || filterElements.Contains(firstName))
                            {
                                mapped(firstName, secondName);
                                // This continue stops the reversed check, so each pair is reported
                                // at most once.
                                continue;
                            }
                        }
                        // This check is also reached when the first order matched but the filter
                        // excluded firstName.
                        if (srcInterf.DataElements.Contains(secondDataPrototype) && targetInterf.DataElements.Contains(firstDataPrototype))
                        {
                            if (filterElements == null || filterElements.Contains(secondName))
                            {
                                mapped(secondName, firstName);
                                continue;
                            }
                        }
                    }
                }
            }
        }
    }

    private void AddOrUpdateToBeReroutedDataElements(IPortPrototype port, IList<ISwComponentPrototype> targetPath, IPortPrototype targetPort, IDictionary<string, Tuple<string, ISet<IDataMapping>>> nextDataElements)
    {
        // Get returns null when no entry exists yet for this path and target port.
        var portToDataElements = ToBeReroutedDataElements.Get(targetPath, targetPort);
        if (portToDataElements == null)
        {
            portToDataElements = new Dictionary<IPortPrototype, IDictionary<string, Tuple<string, ISet<IDataMapping>>>>()
            {
                {port, nextDataElements}
            };
            ToBeReroutedDataElements.Add(targetPath, targetPort, portToDataElements);
        }
        else if (!portToDataElements.ContainsKey(port))
        {
            // nextDataElements is stored by reference, so later merges for the same port change
            // the caller's dictionary.
            portToDataElements.Add(port, nextDataElements);
        }
        else
        {
            foreach (var dataElement in nextDataElements)
            {
                var de = dataElement.Key;
                var portDataElements = portToDataElements[port];
                if (portDataElements.ContainsKey(de))
                {
                    // The data mapping sets are merged, and the existing entry's string is kept.
                    portDataElements[de].Item2.UnionWith(dataElement.Value.Item2);
                }
                else
                {
                    // A new name's tuple is stored as is, shared with nextDataElements.
                    portDataElements.Add(de, dataElement.Value);
                }
            }
        }
    }
}
