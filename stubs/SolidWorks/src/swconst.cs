// Stand-in for the SolidWorks constants interop (SolidWorks.Interop.swconst): only the enum members the add-in uses, with the host's values.
namespace SolidWorks.Interop.swconst
{
    public enum swDocumentTypes_e { swDocNONE = 0, swDocPART = 1, swDocASSEMBLY = 2, swDocDRAWING = 3 }

    public enum swNotifyEntityType_e { swNotifyComponent = 2 }

    public enum swComponentSuppressionState_e
    {
        swComponentSuppressed = 0, swComponentLightweight = 1, swComponentFullyResolved = 2, swComponentResolved = 3
    }

    public enum swDestroyNotifyType_e { swDestroyNotifyDestroy = 0, swDestroyNotifyHidden = 1 }

    /// <summary>Values of IModelDoc2.LengthUnit and GetUnits()[0].</summary>
    public enum swLengthUnit_e
    {
        swMM = 0, swCM = 1, swMETER = 2, swINCHES = 3, swFEET = 4, swFEETINCHES = 5,
        swANGSTROM = 6, swNANOMETER = 7, swMICRON = 8, swMIL = 9, swUIN = 10
    }
}
