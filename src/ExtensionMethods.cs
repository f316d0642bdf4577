/*
 * Extension methods that give one way to reach members which differ between model element
 * variants: provided, required and provided-required port prototypes, P- and R-port instance refs
 * in a composition, data-to-signal mappings, mapping constraints and signal path constraints. Each
 * method picks the variant by runtime type tests (as/is) and then reads or writes that variant's
 * own descriptor. The public port helpers hard-cast the last variant, so an object of none of the
 * known kinds throws InvalidCastException, while the internal getters return null instead. Two
 * generic helpers for dictionary lookup and reference-based index search close the class.
 */
#region Using Directives
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition.DelegationSwConnectorDescriptors;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition.PPortInCompositionInstanceRefSubtypes;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Composition.RPortInCompositionInstanceRefSubtypes;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components.PPortPrototypeSubtypes;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components.PRPortPrototypeSubtypes;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components.RPortPrototypeSubtypes;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.Components.SwComponentTypeDescriptors;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SWComponentTemplate.PortInterface;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.DataMapping;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.SWmapping;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate.SignalPaths;
using torneTec.SystemDesk.DomainModel.EntityFoundation.EntityDescriptors;
using torneTec.SystemDesk.DomainModel.AUTOSAR.SystemTemplate;
using System.Collections.Generic;
using System.Linq;
#endregion

namespace torneTec.SystemDesk.Components.SystemExtract
{
    // Provides extension methods 
    public static class ExtensionMethods
    {
        // Context Component Port In Composition Instance Ref

        public static IARPropertyDescriptor<ISwComponentPrototype> GetContextComponentDescriptor(this IPortInCompositionTypeInstanceRef portRef)
        {
            // A P-port instance ref answers directly; anything else is taken to be an R-port
            // instance ref, so an object of neither kind makes the cast throw InvalidCastException
            // and a null portRef fails on the property access.
            var ppIref = portRef as IPPortInCompositionInstanceRef;
            if (ppIref == null)
            {
                var rpIref = (IRPortInCompositionInstanceRef)portRef;
                return rpIref.ContextComponentRef;
            }
            return ppIref.ContextComponentRef;
        }

        // Target Port In Composition Instance Ref

        public static IARPropertyDescriptor GetTargetPortDescriptor(this IPortInCompositionTypeInstanceRef portRef)
        {
            // Same dispatch as GetContextComponentDescriptor, but the target property has a
            // different name and type per kind (TargetPPortRef, TargetRPortRef), so only the
            // untyped descriptor can be returned for both.
            var ppIref = portRef as IPPortInCompositionInstanceRef;
            if (ppIref == null)
            {
                var rpIref = (IRPortInCompositionInstanceRef)portRef;
                return rpIref.TargetRPortRef;
            }
            return ppIref.TargetPPortRef;
        }

        public static void SetContextComponent(this IPortInCompositionTypeInstanceRef portRef, ISwComponentPrototype swc)
        {
            // The P variant is tested first and returns early, so the R cast below is reached only
            // for refs that are not P-port instance refs.
            var ppIref = portRef as IPPortInCompositionInstanceRef;
            if (ppIref != null)
            {
                ppIref.ContextComponentRef.Set(swc);
                return;
            }
            var rpIref = (IRPortInCompositionInstanceRef)portRef;
            rpIref.ContextComponentRef.Set(swc);
        }

        public static void SetTargetPort(this IPortInCompositionTypeInstanceRef portRef, IPortPrototype port)
        {
            var ppIref = portRef as IPPortInCompositionInstanceRef;
            if (ppIref != null)
            {
                // The port is cast to the reference type the descriptor accepts, so it must
                // implement ITargetPPortRef here, or ITargetRPortRef below, or
                // InvalidCastException is thrown.
                ppIref.TargetPPortRef.Set((ITargetPPortRef)port);
                return;
            }
            var rpIref = (IRPortInCompositionInstanceRef)portRef;
            rpIref.TargetRPortRef.Set((ITargetRPortRef)port);
        }
        
        // Port Prototype        

        public static IARPropertyDescriptor GetInterfaceDescriptor(this IPortPrototype port)
        {
            // Three-way dispatch: P-port, then R-port, and whatever remains is cast to
            // IPRPortPrototype.
            var ppProt = port as IPPortPrototype;
            if (ppProt == null)
            {
                var rpProt = port as IRPortPrototype;
                if (rpProt == null)
                {
                    var prpProt = (IPRPortPrototype)port;
                    return prpProt.ProvidedRequiredInterfaceTref;
                }
                return rpProt.RequiredInterfaceTref;
            }
            return ppProt.ProvidedInterfaceTref;
        }

        public static IPortInterface GetInterface(this IPortPrototype port)
        {
            // The interface the port of any kind is typed by, or null when it is not set.
            return port.GetInterfaceDescriptor().GetValue as IPortInterface;
        }

        public static void SetInterface(this IPortPrototype port, IPortInterface interf)
        {
            // interf must implement the reference interface that matches the port's kind
            // (provided, required or provided-required), otherwise the cast throws.
            var ppProt = port as IPPortPrototype;
            if (ppProt != null)
            {
                ppProt.ProvidedInterfaceTref.Set((IProvidedInterfaceTref)interf);
                return;
            }
            var rpProt = port as IRPortPrototype;
            if (rpProt != null)
            {
                rpProt.RequiredInterfaceTref.Set((IRequiredInterfaceTref)interf);
                return;
            }
            var prpProt = (IPRPortPrototype)port;
            prpProt.ProvidedRequiredInterfaceTref.Set((IProvidedRequiredInterfaceTref)interf);
        }

        public static IPortPrototype AddNewPortPrototypeOfType(this IPortsDescriptor ports, IPortPrototype type)
        {
            // Only the kind of type is used; none of its contents reach the new port. Anything
            // that is neither a P- nor an R-port, including null, produces a new PR-port.
            if (type is IPPortPrototype)
            {
                return ports.AddNewPPortPrototype();
            }

            if (type is IRPortPrototype)
            {
                return ports.AddNewRPortPrototype();
            }

            return ports.AddNewPRPortPrototype();
        }

        public static IPortInCompositionTypeInstanceRef SetNewPortInCompositionInstanceRefOfType(this IInnerPortIrefDescriptor innerPortIref, IPortPrototype type)
        {
            // PR-ports share the P-port instance ref kind; R-ports and any other value, including
            // null, get an R-port instance ref.
            if ((type is IPPortPrototype) || (type is IPRPortPrototype))
            {
                return innerPortIref.SetNewPPortInCompositionInstanceRef();
            }

            return innerPortIref.SetNewRPortInCompositionInstanceRef();
        }

        // DataToSignalMapping

        internal static IPropertyDescriptor<IVariableDataPrototypeInSystemInstanceRef> GetDataElementRefDescriptor(this IDataMapping senderReceiverMapping)
        {
            // Signal and signal-group mappings both carry a data element iref; any other mapping
            // kind, such as a client-server mapping, yields null, so callers must check the
            // result.
            var senderReceiverToSignalMapping = senderReceiverMapping as ISenderReceiverToSignalMapping;
            if (senderReceiverToSignalMapping == null)
            {
                var senderReceiverToSignalGroupMapping = senderReceiverMapping as ISenderReceiverToSignalGroupMapping;
                if (senderReceiverToSignalGroupMapping == null)
                {
                    return null;
                }
                return senderReceiverToSignalGroupMapping.DataElementIref;
            }
            return senderReceiverToSignalMapping.DataElementIref;
        }

        internal static IPropertyDescriptor<IOperationInSystemInstanceRef> GetOperationRefDescriptor(this IDataMapping clientServerMapping)
        {
            // Null for every mapping except a client-server-to-signal mapping.
            var clientServerToSignalMapping = clientServerMapping as IClientServerToSignalMapping;
            if (clientServerToSignalMapping == null)
            {
                return null;
            }
            return clientServerToSignalMapping.ClientServerOperationIref;
        }

        // IMappingConstraint

        internal static IListDescriptor<IComponentInSystemInstanceRef> GetComponentRefsDescriptor(this IMappingConstraint mappingConstraint)
        {
            // Clustering and separation both hold a component iref list; any other constraint kind
            // returns null.
            var componentClustering = mappingConstraint as IComponentClustering;
            if (componentClustering == null)
            {
                var componentSeparation = mappingConstraint as IComponentSeparation;
                if (componentSeparation == null)
                {
                    return null;
                }
                return componentSeparation.SeparatedComponentIrefs;
            }
            return componentClustering.ClusteredComponentIrefs;
        }

        //ISignalPathConstraint
        internal static IListDescriptor<ISwcToSwcOperationArguments> GetOperationArgumentsDescriptor(this ISignalPathConstraint pathConstraint)
        {
            // Common and forbidden signal paths expose the same operations list type; any other
            // constraint kind returns null.
            var commonSignalPath = pathConstraint as ICommonSignalPath;
            if (commonSignalPath == null)
            {
                var forbiddenSignalPath = pathConstraint as IForbiddenSignalPath;
                if (forbiddenSignalPath == null)
                {
                    return null;
                }
                return forbiddenSignalPath.Operations;
            }
            return commonSignalPath.Operations;
        }

        internal static IListDescriptor<ISwcToSwcSignal> GetSignalsDescriptor(this ISignalPathConstraint pathConstraint)
        {
            // Same dispatch as GetOperationArgumentsDescriptor, for the signals list.
            var commonSignalPath = pathConstraint as ICommonSignalPath;
            if (commonSignalPath == null)
            {
                var forbiddenSignalPath = pathConstraint as IForbiddenSignalPath;
                if (forbiddenSignalPath == null)
                {
                    return null;
                }
                return forbiddenSignalPath.Signals;
            }
            return commonSignalPath.Signals;
        }

        // Extended Dict 
        public static T Get<T>(this IDictionary<T, T> dict, T key, T defaultValue = default(T)) where T: class
        {
            // A null key returns defaultValue without reaching ContainsKey. Key and value share
            // type T. Example: for {a→b}, Get(a) gives b, Get(c) gives null unless a default is
            // passed.
            return key != null && dict.ContainsKey(key) ? dict[key] : defaultValue;
        }

        // IndexOf extension
        public static int IndexOf<T>(this IEnumerable<T> list, T elem) where T : class
        {
            // index is incremented inside the predicate for each element FirstOrDefault visits,
            // and enumeration stops at the first match, so index ends at the match position.
            // Example: [a, b, c] with elem b: the predicate sees a (index 0), then b (index 1,
            // match), so 1 is returned. Comparison is by reference because T is constrained to
            // class; no match returns -1.
            var index = -1;
            return list.FirstOrDefault(e => { index++; return e == elem; }) != null ? index : -1;
        }
    }
}
