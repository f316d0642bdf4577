/*
 * Decides what happens to ports of a nested composition when a system extract drops data elements.
 * It also finds which port sits across a connector. IsAssemblyToSwcPort and
 * IsDelegationToInnerSwcPort match one end of an assembly or delegation connector against a given
 * prototype and port and return the port at the other end. RemovePortOrReduceInterface then asks
 * whether other delegation or pass-through connectors inside the inner composition still reach
 * that port. If none do, it removes the port or trims its sender-receiver interface. If some do,
 * it trims only the data elements none of them use. Errors go through WarningHelper with Sys, and
 * the ReplacedConnectors, ReplacedPorts and ReplacedSwcPrototypes lookups are keyed by the
 * original root prototype and port path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ms = torneTec.SystemDesk.DomainModel;
using Ar = torneTec.SystemDesk.DomainModel.AUTOSAR;
using System.Windows;
using torneTec.SystemDesk;
using torneTec.SystemDesk.GuiFoundation;
using torneTec.SystemDesk.Components.SystemExtract.Internal;

namespace torneTec.SystemDesk.Components.SystemExtract
{
    public partial class SystemExtractExporter
    {
        /// <summary>
        /// Returns true when one end of the assembly connector is exactly this prototype and port,
        /// and outputs the opposite prototype and port. The provider end is tested first, so a
        /// connector with both ends on the same port yields the requester end.
        /// </summary>
        bool IsAssemblyToSwcPort(
        ms::AUTOSAR.SWComponentTemplate.Composition.IAssemblySwConnector assembly,
        ms::AUTOSAR.SWComponentTemplate.Composition.ISwComponentPrototype swc,
        ms::AUTOSAR.SWComponentTemplate.Components.IPortPrototype port,
        out ms::AUTOSAR.SWComponentTemplate.Composition.ISwComponentPrototype targetSwc,
        out ms::AUTOSAR.SWComponentTemplate.Components.IPortPrototype targetPort,
        bool ignoreErrors = false)
        {
            targetSwc = null;
            targetPort = null;
            // With ignoreErrors false, an unset or deleted instance ref ends the check with false
            // and both outputs null. With ignoreErrors true, the Value reads below run without any
            // such guard.
            if (!ignoreErrors &&
                (WarningHelper.TargetIsUnsetOrDeleted(Sys, assembly, assembly.ProviderIref) ||
                 WarningHelper.TargetIsUnsetOrDeleted(Sys, assembly, assembly.RequesterIref)))
            {
                return false;
            }

            var provider = assembly.ProviderIref.Value;
            var requester = assembly.RequesterIref.Value;
            if (!ignoreErrors &&
                (WarningHelper.TargetIsMissingOrDeleted(Sys, assembly, assembly.ProviderIref.GetGuiPropertyName + ".", provider.ContextComponentRef) ||
                 WarningHelper.TargetIsMissingOrDeleted(Sys, assembly, assembly.ProviderIref.GetGuiPropertyName + ".", provider.TargetPPortRef) ||
                 WarningHelper.TargetIsMissingOrDeleted(Sys, assembly, assembly.RequesterIref.GetGuiPropertyName + ".", requester.ContextComponentRef) ||
                 WarningHelper.TargetIsMissingOrDeleted(Sys, assembly, assembly.RequesterIref.GetGuiPropertyName + ".", requester.TargetRPortRef)))
            {
                return false;
            }

            // Example: if swc is the provider context and port its P-port, the result is the
            // requester's context and R-port, read as a generic port prototype.
            if (provider.ContextComponentRef.Value == swc &&
                provider.TargetPPortRef.Value == port)
            {
                targetSwc = requester.ContextComponentRef.Value;
                targetPort = requester.TargetRPortRef.ValueAs<ms::AUTOSAR.SWComponentTemplate.Components.IPortPrototype>();
            }
            else if (
                requester.ContextComponentRef.Value == swc &&
                requester.TargetRPortRef.Value == port)
            {
                targetSwc = provider.ContextComponentRef.Value;
                targetPort = provider.TargetPPortRef.ValueAs<ms::AUTOSAR.SWComponentTemplate.Components.IPortPrototype>();
            }
            else
            {
                // The connector does not touch this prototype and port, so the outputs keep their
                // null values.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the delegation's inner instance ref points at this prototype and port.
        /// targetPort is always the delegation's outer port once the checks pass, so callers get it
        /// even when the result is false.
        /// </summary>
        bool IsDelegationToInnerSwcPort(
            ms::AUTOSAR.SWComponentTemplate.Composition.IDelegationSwConnector delegation,
            ms::AUTOSAR.SWComponentTemplate.Composition.ISwComponentPrototype swc,
            ms::AUTOSAR.SWComponentTemplate.Components.IPortPrototype port,
            out ms::AUTOSAR.SWComponentTemplate.Components.IPortPrototype targetPort,
            bool ignoreErrors = false)
        {
            targetPort = null;
            if (!ignoreErrors &&
                (WarningHelper.TargetIsUnsetOrDeleted(Sys, delegation, delegation.InnerPortIref) || WarningHelper.TargetIsMissingOrDeleted(Sys, delegation, delegation.OuterPortRef)))
            {
                return false;
            }

            var inner = delegation.InnerPortIref.Value;
            // This null check runs even when ignoreErrors is true, so a missing inner ref always
            // yields false.
            if (inner == null)
                return false;

            var innerSwcDescriptor = inner.GetContextComponentDescriptor();
            var innerPortDescriptor = inner.GetTargetPortDescriptor();
            var prefix = delegation.InnerPortIref.GetGuiPropertyName + ".";
            if (!ignoreErrors &&
                (WarningHelper.TargetIsMissingOrDeleted(Sys, delegation, prefix, innerSwcDescriptor) ||
                 WarningHelper.TargetIsMissingOrDeleted(Sys, delegation, prefix, innerPortDescriptor)))
            {
                return false;
            }

            // The outer port is assigned before the match test, so a false result can still carry
            // a non-null targetPort.
            targetPort = delegation.OuterPortRef.ValueAs<ms::AUTOSAR.SWComponentTemplate.Components.IPortPrototype>();
            return innerSwcDescriptor.Value == swc && innerPortDescriptor.GetValue == port;
        }

        /// <summary>
        /// The ref flag remove comes in as the caller's wish to drop the port. It is cleared as
        /// soon as another connector still uses the port, so afterwards it tells the caller whether
        /// the port was really removable. innerInterf ends null when the port is removed or on
        /// early exit. Otherwise it holds the interface the port now uses.
        /// </summary>
        void RemovePortOrReduceInterface(
            ms::AUTOSAR.SystemTemplate.IRootSwCompositionPrototype origSwa,
            IList<ms::AUTOSAR.SWComponentTemplate.Composition.ISwComponentPrototype> origPortPath,
            ms::AUTOSAR.SWComponentTemplate.Composition.ISwConnector connector,
            ms::AUTOSAR.SWComponentTemplate.Composition.ISwComponentPrototype innerSwc,
            ms::AUTOSAR.SWComponentTemplate.Components.IPortPrototype origInnerPort,
            ms::AUTOSAR.SWComponentTemplate.Components.IPortPrototype innerPort,
            ICollection<string> dataElementNames,
            out ms::AUTOSAR.SWComponentTemplate.PortInterface.ISenderReceiverInterface innerInterf,
            ref bool remove)
        {
            innerInterf = null;

            // no warning because the reason why this might occur is already output at an earlier place
            if (innerSwc == null || innerSwc.IsDeleted ||
                innerPort == null || innerPort.IsDeleted)
                return;

            // Only a composition type has connectors to inspect; any other type, or a deleted one,
            // leaves everything unchanged.
            if (!(innerSwc.TypeTref.Value is ms::AUTOSAR.SWComponentTemplate.Composition.ICompositionSwComponentType innerComp) ||
                innerComp.IsDeleted)
                return;

            var innerPortInterfaceDescriptor = innerPort.GetInterfaceDescriptor();
            innerInterf = innerPortInterfaceDescriptor.GetValue as ms::AUTOSAR.SWComponentTemplate.PortInterface.ISenderReceiverInterface;
            // no warning because type does not fit and the reason why this might occur is already output at an earlier place
            if (WarningHelper.TargetIsMissingOrDeleted(Sys, origInnerPort, innerPortInterfaceDescriptor) || innerInterf == null)
                return;

            // look for further usages of the reduced port
            // exclude the connector itself because it is only removed or updated afterwards, not now
            var allDelegations =
                (from conn in innerComp.Connectors.OfType<ms::AUTOSAR.SWComponentTemplate.Composition.IDelegationSwConnector>()
                 where
                 conn != connector &&
                 conn.OuterPortRef.Value == innerPort &&
                 conn.InnerPortIref.Value != null
                 select conn).ToArray();
            // A pass-through counts when either of its outer ports is innerPort and both refs are
            // set, because the loop below needs the port on the other side.
            var allPassThroughs =
                (from conn in innerComp.Connectors.OfType<ms::AUTOSAR.SWComponentTemplate.Composition.IPassThroughSwConnector>()
                 where
                     conn != connector &&
                     conn.ProvidedOuterPortRef.Value != null && conn.RequiredOuterPortRef.Value != null &&
                     (conn.ProvidedOuterPortRef.Value == innerPort || conn.RequiredOuterPortRef.Value == innerPort)
                 select conn).ToArray();
            // No other connector reaches innerPort, so the requested names can be acted on
            // directly. The port is either taken off the composition, or its interface is rebuilt
            // with dataElementNames passed to ReduceInterface as the predicate.
            if (allDelegations.Length == 0 && allPassThroughs.Length == 0)
            {
                if (remove)
                {
                    innerComp.Ports.Remove(innerPort);
                    innerInterf = null;
                }
                else
                {
                    innerInterf = ReduceInterface(innerInterf, dataElementNames.Contains);
                    innerPort.SetInterface(innerInterf);
                }
                return;
            }

            // "future-proof" the elements to be removed
            remove = false;

            // Maps each name found both on the interface and in dataElementNames to true, meaning
            // still removable. Example: interface A, B, C and names B, C, D give candidates B and
            // C; if a delegation uses C, only B is removed.
            var candidatesForRemoval = (from elem in innerInterf.DataElements.Select(elem => elem.ShortName.Value).Intersect(dataElementNames)
                                        select elem).ToDictionary(s => s, _ => true);
            // None of the requested names exists on the interface, so there is nothing to trim;
            // remove is already false, so the port stays.
            if (candidatesForRemoval.Count == 0)
                return;

            // look for usages and see whether the removal would break something
            foreach (var deleg in allDelegations)
            {
                // InnerPortIref.Value is non-null here because the query above filtered out
                // delegations without it.
                var innerPortIref = deleg.InnerPortIref.Value;
                var innerPortIrefPrefix = deleg.InnerPortIref.GetGuiPropertyName + ".";
                // no warning because the check was already done above
                var innerSwcDescr = innerPortIref.GetContextComponentDescriptor();
                // The key lookup is passed as a lambda, so ReplacedConnectors is only consulted if
                // the helper calls it. A missing or deleted inner context skips this delegation
                // without protecting any names.
                if (WarningHelper.TargetIsMissingOrDeleted(Sys, () => ReplacedConnectors.GetKey(origSwa, origPortPath, deleg), innerPortIrefPrefix, innerSwcDescr))
                    continue;

                var innerRealSwc = innerSwcDescr.Value;
                // no warning because the check was already done above
                var innerRealSwcTargetPortDescr = innerPortIref.GetTargetPortDescriptor();
                if (WarningHelper.TargetIsMissingOrDeleted(Sys, () => ReplacedConnectors.GetKey(origSwa, origPortPath, deleg), innerPortIrefPrefix, innerRealSwcTargetPortDescr))
                    continue;

                // The interface descriptor is read right after this cast, so the target is
                // expected to be a port prototype.
                var innerRealSwcTargetPort = innerRealSwcTargetPortDescr.GetValue as ms::AUTOSAR.SWComponentTemplate.Components.IPortPrototype;
                // no warning because target type does not fit and the reason why this might occur is already output at an earlier place
                var innerRealSwcTargetPortInterfaceDescriptor = innerRealSwcTargetPort.GetInterfaceDescriptor();
                if (WarningHelper.TargetIsMissingOrDeleted(Sys, () => ReplacedPorts.GetKey(origSwa, origPortPath, innerRealSwcTargetPort), innerRealSwcTargetPortInterfaceDescriptor))
                    continue;

                // Only sender-receiver targets can use data elements, so other interface kinds
                // protect nothing.
                if ((innerRealSwcTargetPortInterfaceDescriptor.GetValue as ms::AUTOSAR.SWComponentTemplate.PortInterface.ISenderReceiverInterface) == null)
                    continue;

                // The inner port lies one level deeper, so its replacement is looked up with
                // origPortPath extended by the replaced inner prototype. When no replacement
                // exists, the current port is passed to GetUsedDataElements instead.
                var realReplacedSwc = ReplacedSwcPrototypes.GetKey(origSwa, origPortPath, innerRealSwc);
                var innerReplacedRealPort = ReplacedPorts.GetKey(origSwa, new List<ms::AUTOSAR.SWComponentTemplate.Composition.ISwComponentPrototype>(origPortPath) { realReplacedSwc }, innerRealSwcTargetPort);
                // get all usages...
                foreach (var toKeep in GetUsedDataElements(deleg, origInnerPort, innerPort, innerReplacedRealPort ?? innerRealSwcTargetPort, innerRealSwcTargetPort).Where(s => candidatesForRemoval.ContainsKey(s) && candidatesForRemoval[s]))
                    // ...and "future-proof" them
                    candidatesForRemoval[toKeep] = false;
            }
            foreach (var passThrough in allPassThroughs)
            {
                // Picks the pass-through's outer port that is not innerPort, which is the port
                // whose usage may keep names alive.
                var innerRealSwcTargetPort = passThrough.ProvidedOuterPortRef.Value != innerPort ? passThrough.ProvidedOuterPortRef.Value : passThrough.RequiredOuterPortRef.Value;
                // no warning because target type does not fit and the reason why this might occur is already output at an earlier place
                var innerRealSwcTargetPortInterfaceDescriptor = innerRealSwcTargetPort.GetInterfaceDescriptor();
                if (WarningHelper.TargetIsMissingOrDeleted(Sys, () => ReplacedPorts.GetKey(origSwa, origPortPath, innerRealSwcTargetPort), innerRealSwcTargetPortInterfaceDescriptor))
                    continue;

                if ((innerRealSwcTargetPortInterfaceDescriptor.GetValue as ms::AUTOSAR.SWComponentTemplate.PortInterface.ISenderReceiverInterface) == null)
                    continue;

                // no warning because the reason why this might occur is already output at an earlier place
                var innerReplacedRealPort = ReplacedPorts.GetKey(origSwa, origPortPath, innerRealSwcTargetPort);
                foreach (var toKeep in GetUsedDataElements(passThrough, origInnerPort, innerPort, innerReplacedRealPort ?? innerRealSwcTargetPort, innerRealSwcTargetPort).Where(s => candidatesForRemoval.ContainsKey(s) && candidatesForRemoval[s]))
                    candidatesForRemoval[toKeep] = false;
            }

            // Entries still true were used by no delegation or pass-through and are safe to drop
            // from the interface.
            var unusedDataElements = new HashSet<string>(from entry in candidatesForRemoval where entry.Value select entry.Key);
            // if there are elements to remove then reduce the interface
            if (unusedDataElements.Count > 0)
            {
                // Only the unused names are removed, so data elements still reached through other
                // connectors stay on the port's interface.
                innerInterf = ReduceInterface(innerInterf, unusedDataElements.Contains);
                innerPort.SetInterface(innerInterf);
            }
        }
    }
}
