/*
 * Component whose part setup builds a SystemExtractPart through the base class's included-part
 * factory, typed with ICreateSystemExtracts.
 */
namespace torneTec.SystemDesk.Components;
using torneTec.SystemDesk.ComponentFoundation;
using torneTec.SystemDesk.Components.SystemExtract;
using torneTec.SystemDesk.Components.SystemExtract.ExportedTypes;

public class SystemExtractComponent : ComponentBase
{
    #region Private Data

    /// <summary>
    /// Assigned only in CreateAndPublishParts.
    /// </summary>
    private SystemExtractPart systemExtractPart;

    #endregion

    #region Protected Methods

    protected override void CreateAndPublishParts()
    {
        this.systemExtractPart = CreateIncludedComponentPart<SystemExtractPart, ICreateSystemExtracts>();
    }

    #endregion
}
