// Stand-in for the SystemDesk host: model roots, packages and referrable elements.
using System.Linq;
using torneTec.SystemDesk.DomainModel.EntityFoundation.Core;
using torneTec.SystemDesk.DomainModel.EntityFoundation.EntityDescriptors;

namespace torneTec.SystemDesk.DomainModel.AUTOSAR.GenericStructure.GeneralTemplateClasses
{
    /// <summary>
    /// Packages own elements and subpackages through child lists. OwningPackage is the owner cast
    /// with as, so it is null unless a package owns the element. CreatePackageForSystemExtract adds
    /// a new named subpackage, and MoveElementTo adds the element to the target package's Elements.
    /// </summary>
    public interface IReferrable : IBaseElement
    {
        ValueDescriptor<string> ShortName { get; }
        string AUTOSARPathName { get; }
    }

    public interface IPackageableElement : IReferrable
    {
        IARPackage OwningPackage { get; }
    }

    public interface IARPackage : IReferrable
    {
        IARPackage OwningPackage { get; }
        IListDescriptor<IPackageableElement> Elements { get; }
        IListDescriptor<IARPackage> ArPackages { get; }
        IARPackage CreatePackageForSystemExtract(string name);
        void MoveElementTo(IPackageableElement element, IARPackage package);
    }

    public abstract class PackageableElement : ReferrableEntity, IPackageableElement
    {
        public IARPackage OwningPackage => Owner as IARPackage;
    }

    public class ARPackage : ReferrableEntity, IARPackage
    {
        public IARPackage OwningPackage => Owner as IARPackage;
        public IListDescriptor<IPackageableElement> Elements => D<ChildList<IPackageableElement>>();
        public IListDescriptor<IARPackage> ArPackages => D<ChildList<IARPackage>>();

        public IARPackage CreatePackageForSystemExtract(string name)
        {
            var package = new ARPackage();
            package.ShortName.Set(name);
            ArPackages.Add(package);
            return package;
        }

        public void MoveElementTo(IPackageableElement element, IARPackage package) => package.Elements.Add(element);
    }
}

namespace torneTec.SystemDesk.DomainModel.AUTOSAR
{
    using torneTec.SystemDesk.DomainModel.AUTOSAR.GenericStructure.GeneralTemplateClasses;

    /// <summary>Root of a model file.</summary>
    public class AUTOSAR : Entity
    {
        public IListDescriptor<IARPackage> ArPackages => D<ChildList<IARPackage>>();
    }

    public interface IEcuConfiguration : IBaseElement
    {
    }

    /// <summary>Root of an ECU configuration file.</summary>
    public class EcuConfiguration : AUTOSAR, IEcuConfiguration
    {
    }
}
