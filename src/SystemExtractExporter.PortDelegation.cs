/*
 * Lifts a sender-receiver port from a nested component prototype up to the root software
 * composition, one level per call. At each level it adds an outer port on the enclosing
 * composition and a delegation connector to the port below. It takes the path list from its end
 * and shortens the caller's list in place. At the root it can rename data elements through a
 * variable-and-parameter interface mapping, then repoints the given data mappings at the new root
 * port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Datatype;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.PortInterface;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.DataMapping;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition.DelegationSwConnectorSubtypes;
using torneTec.SystemDesk.DomainModel.EntityFoundation.EntityDescriptors;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.VariableDataPrototypeInSystemInstanceRefSubtypes;


namespace torneTec.SystemDesk.Components.SystemExtract
{
    public partial class SystemExtractExporter
    {
        /// <summary>
        /// dataElements is keyed by the element's short name; Item1 is the name wanted at the root
        /// and Item2 holds the data mappings to repoint. path must hold at least one prototype.
        /// </summary>
        private void DelegatePortToSwa(
            IRootSwCompositionPrototype swa,
            IList<ISwComponentPrototype> path, 
            IPortPrototype port,
            IDictionary<string, Tuple<string, ISet<IDataMapping>>> dataElements,
            IPortInterfaceMappingSet pIMS)
        {
            // The last entry owns port; the composition holding the new port is the type of the
            // second-to-last entry, or the root composition's type when only one entry is left.
            var swcPrototype = path[path.Count() - 1];
            var parent = path.Count() > 1 ? path[path.Count() - 2] : null;
            var composition = parent != null ? (ICompositionSwComponentType)parent.TypeTref.Value : swa.SoftwareCompositionTref.Value;

            // Ports whose interface is not sender-receiver are left alone.
            var intf = port.GetInterfaceDescriptor().GetValue as ISenderReceiverInterface;
            if (intf == null) { return; }

            // if name not included, no delegation needed
            var intfelemNameSet = intf.DataElements.Select(elem => elem.ShortName.Value).ToArray();
            // Nothing is delegated unless at least one of the interface's element names is a key
            // of dataElements.
            if (!intfelemNameSet.Any(e => dataElements.ContainsKey(e))) { return; }

            // if not all required names are included, keep the required ones
            ISenderReceiverInterface newInterf = intfelemNameSet.All(e => dataElements.ContainsKey(e)) ? intf: ReduceInterface(intf, name => !dataElements.ContainsKey(name));

            // add new port to chosen component type
            var newport = composition.Ports.AddNewPortPrototypeOfType(port);
            newport.SetInterface(newInterf);
            // IncrementName avoids clashing with existing ports on the composition, e.g. "P" taken
            // gives "P1".
            newport.ShortName.Set(IncrementName(port.ShortName.Value, s => composition.Ports.Any(p => p.ShortName.Value == s)));
            var delegation = composition.Connectors.AddNewDelegationSwConnector();
            delegation.OuterPortRef.Set((IOuterPortRef)newport);
            // The inner end names both the child prototype and its port, which is what ties the
            // new outer port to the level below.
            var inner = delegation.InnerPortIref.SetNewPortInCompositionInstanceRefOfType(port);
            inner.SetContextComponent(swcPrototype);
            inner.SetTargetPort(port);

            // if there is a parent, continue
            if (parent != null)
            {
                // Dropping the last entry makes the parent the owner of newport for the next call,
                // which lifts newport one level higher.
                path.RemoveAt(path.Count() - 1);
                DelegatePortToSwa(swa, path, newport, dataElements, pIMS);
            }
            // else, we are at the root
            else
            {
                // the names that the renaming below gives the data elements, by their old name
                var renamed = new Dictionary<string, string>();
                // if there are DEs in IVMs the interface needs to be adapted
                if (pIMS != null)
                {
                    // A mapping is only needed when at least one entry's wanted name differs from
                    // its current name.
                    if (dataElements.Any(elemEntry => elemEntry.Key != elemEntry.Value.Item1))
                    {
                        if(newInterf == intf)
                        {
                            // The predicate matches no name, so no element is dropped; the
                            // renaming below then acts on ReduceInterface's result rather than on
                            // intf, which the inner ports still use.
                            newInterf = ReduceInterface(newInterf, s => false);
                            newport.SetInterface(newInterf);
                        }

                        // add an IVM
                        IVariableAndParameterInterfaceMapping ivm = pIMS.PortInterfaceMappings.AddNewVariableAndParameterInterfaceMapping();
                        foreach (var elemEntry in dataElements)
                        {
                            var oldName = elemEntry.Key;
                            var newName = elemEntry.Value.Item1;
                            if (oldName != newName)
                            {
                                var varDat = intf.DataElements.FirstOrDefault(elem => elem.ShortName.Value == oldName);
                                var varDatNew = newInterf.DataElements.FirstOrDefault(elem => elem.ShortName.Value == oldName);

                                // in case there is a DE in the IVM but not in the interface there is nothing to do
                                if (varDat != null && varDatNew != null)
                                {
                                    // The element still carries oldName, so the check only changes
                                    // newName if another element already has it, e.g. "Speed"
                                    // taken gives "Speed1".
                                    newName = IncrementName(newName, s => newInterf.DataElements.Any(elem => elem.ShortName.Value == s));
                                    varDatNew.ShortName.Set(newName);
                                    renamed[oldName] = newName;

                                    // Each data mapping pairs the original element with its
                                    // renamed counterpart on the root port's interface.
                                    var d = ivm.DataMappings.AddNew();
                                    d.FirstDataPrototypeRef.Set(varDat);
                                    d.SecondDataPrototypeRef.Set(varDatNew);
                                }
                            }
                        }
                        // The mapping is attached only to the root-level delegation connector.
                        delegation.MappingRef.Set(ivm);
                    }
                }

                // Entries without data mappings have nothing to repoint and are skipped.
                foreach(var entry in dataElements.Where(entry => entry.Value.Item2 != null && entry.Value.Item2.Count > 0))
                {
                    // Only renamed elements appear in renamed; every other entry falls back to its
                    // wanted name Item1.
                    var dataName = renamed.TryGetValue(entry.Key, out var uniqueName) ? uniqueName : entry.Value.Item1;
                    foreach(var mapping in entry.Value.Item2)
                    {
                        var dataElementRef = mapping.GetDataElementRefDescriptor().Value;
                        if(dataElementRef != null)
                        {
                            dataElementRef.ContextCompositionRef.Set(swa);
                            // The context component is cleared because the target port now sits
                            // directly on the root composition.
                            dataElementRef.ContextComponentRef.Clear();
                            dataElementRef.ContextPortRef.Set((IContextPortRef)newport);
                            // if data is in IVM, the interface associated with the port has been modified
                            // therefore, we need to find the new data element
                            if (newInterf!= null && !newInterf.IsDeleted)
                            {
                                // FirstOrDefault yields null when no element of newInterf carries
                                // dataName.
                                dataElementRef.TargetDataPrototypeRef.Set(newInterf.DataElements.FirstOrDefault(elem => elem.ShortName.Value == dataName));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Candidates append a counter to the original base, not to the last candidate: with "A"
        /// and "A1" taken, the result is "A2", not "A12".
        /// </summary>
        private static string IncrementName(string name, Func<string, bool> condition)
        {
            var c = 1;
            var n = name;
            while (condition(name))
            {
                name = n + c++;
            }
            return name;
        }
    }
}
