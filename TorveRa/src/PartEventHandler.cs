/*
 * Listens to a part document and forwards four events to the add-in: body visibility changes, new
 * selections, sketch solves and destruction. AttachEventHandlers subscribes these and connects the
 * model views; DetachEventHandlers removes the same four, disconnects the views and drops the
 * document from the add-in's OpenDocs. On destroy the add-in is given the destroy type before the
 * handler detaches itself. Every other handler only returns 0 and is not subscribed.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace TorveRa
{
    public class PartEventHandler : DocumentEventHandler
    {
        /// <summary>
        /// The base document cast to PartDoc; the constructor's cast fails for a model that is not
        /// a part.
        /// </summary>
        PartDoc doc;

        public PartEventHandler(ModelDoc2 modDoc, SwAddin addin) 
            : base(modDoc, addin)
        {
            doc = (PartDoc)document;
        }

        public override bool AttachEventHandlers()
        {
            // Each subscription here needs a matching removal in DetachEventHandlers, or the part
            // keeps a delegate to this object after detach.
            doc.BodyVisibleChangeNotify += OnBodyVisibleChangeNotify;
            doc.DestroyNotify2 += OnDestroyNotify2;
            doc.NewSelectionNotify += OnNewSelectionNotify;
            doc.SketchSolveNotify += OnSketchSolveNotify;
            // Views are connected after the events, adding a DocView entry for each current view.
            ConnectModelViews();
            return true;
        }

        /// <summary>
        /// Also forgets the document in the add-in, so a later resolve can attach it again.
        /// </summary>
        public override bool DetachEventHandlers()
        {
            // Removes the same four subscriptions as AttachEventHandlers, in the same order.
            doc.BodyVisibleChangeNotify -= OnBodyVisibleChangeNotify;
            doc.DestroyNotify2 -= OnDestroyNotify2;
            doc.NewSelectionNotify -= OnNewSelectionNotify;
            doc.SketchSolveNotify -= OnSketchSolveNotify;
            DisconnectModelViews();
            // Dropping the part from OpenDocs lets a later ComponentStateChange in an assembly
            // handler attach a new handler to it.
            userAddin.OpenDocs.Remove(document);
            return true;
        }

        /// <summary>
        /// Not subscribed in AttachEventHandlers, like every other handler here that only returns
        /// 0; unlike the assembly handler, configuration changes are not forwarded for parts.
        /// </summary>
        public int OnActiveConfigChangeNotify()
        {
            return 0;
        }
        public int OnActiveConfigChangePostNotify()
        {
            return 0;
        }
        public int OnActiveDisplayStateChangePostNotify(string displayStateName)
        {
            return 0;
        }
        public int OnActiveDisplayStateChangePreNotify()
        {
            return 0;
        }
        public int OnActiveViewChangeNotify()
        {
            return 0;
        }
        public int OnAddCustomPropertyNotify(string propName, string configuration, string value, int valueType)
        {
            return 0;
        }
        /// <summary>
        /// Item adds, deletes and renames are not subscribed here, so this class sends the add-in
        /// no item notices.
        /// </summary>
        public int OnAddItemNotify(int entityType, string itemName)
        {
            return 0;
        }
        public int OnAutoSaveNotify(string fileName)
        {
            return 0;
        }
        public int OnAutoSaveToStorageNotify()
        {
            return 0;
        }
        public int OnAutoSaveToStorageStoreNotify()
        {
            return 0;
        }
        /// <summary>
        /// Same add-in call as the assembly handler's body-visibility handler, with no arguments.
        /// </summary>
        public int OnBodyVisibleChangeNotify()
        {
            this.userAddin.OnBodyVisibleChange();
            return 0;
        }
        public int OnChangeCustomPropertyNotify(string propName, string configuration, string oldValue, string newValue, int valueType)
        {
            return 0;
        }
        public int OnClearSelectionsNotify()
        {
            return 0;
        }
        public int OnCloseDesignTableNotify(object designTable)
        {
            return 0;
        }
        public int OnCommandManagerTabActivatedPreNotify(int commandTabIndex, string commandTabName)
        {
            return 0;
        }
        public int OnConfigurationChangeNotify(string configurationName, object obj, int objectType, int changeType)
        {
            return 0;
        }
        public int OnConvertToBodiesPostNotify(string fileName, int saveOption, bool preserveGeometryAndSketches)
        {
            return 0;
        }
        public int OnConvertToBodiesPreNotify(string fileName)
        {
            return 0;
        }
        public int OnDeleteCustomPropertyNotify(string propName, string configuration, string value, int valueType)
        {
            return 0;
        }
        public int OnDeleteItemNotify(int entityType, string itemName)
        {
            return 0;
        }
        public int OnDeleteItemPreNotify(int entityType, string itemName)
        {
            return 0;
        }
        public int OnDeleteSelectionPreNotify()
        {
            return 0;
        }
        /// <summary>
        /// Passes destroyType to PartOnDestroy, where the assembly handler calls Clear instead,
        /// then detaches, which also removes the part from OpenDocs.
        /// </summary>
        public int OnDestroyNotify2(int destroyType)
        {
            this.userAddin.PartOnDestroy(destroyType);
            DetachEventHandlers();
            return 0;
        }
        /// <summary>
        /// The older destroy event; only DestroyNotify2 is subscribed, so this does nothing.
        /// </summary>
        public int OnDestroyNotify()
        {
            return 0;
        } 
        public int OnDimensionChangeNotify(object displayDim)
        {
            return 0;
        }
        public int OnDragStateChangeNotify(bool state)
        {
            return 0;
        }
        public int OnDynamicHighlightNotify(bool highlightState)
        {
            return 0;
        }
        public int OnEquationEditorPostNotify(bool changed)
        {
            return 0;
        }
        public int OnEquationEditorPreNotify()
        {
            return 0;
        }
        public int OnFeatureEditPreNotify(object editFeature)
        {
            return 0;
        }
        public int OnFeatureManagerFilterStringChangeNotify(string filterString)
        {
            return 0;
        }
        public int OnFeatureManagerTabActivatedNotify(int commandTabIndex, string commandTabName)
        {
            return 0;
        }
        public int OnFeatureManagerTabActivatedPreNotify(int commandTabIndex, string commandTabName)
        {
            return 0;
        }
        public int OnFeatureManagerTreeRebuildNotify()
        {
            return 0;
        }
        public int OnFeatureSketchEditPreNotify(object editFeature, object featureSketch)
        {
            return 0;
        }
        public int OnFileDropPostNotify(string fileName)
        {
            return 0;
        }
        public int OnFileDropPreNotify(string fileName)
        {
            return 0;
        }
        public int OnFileReloadCancelNotify(int errorCode)
        {
            return 0;
        }
        public int OnFileReloadNotify()
        {
            return 0;
        }
        public int OnFileReloadPreNotify()
        {
            return 0;
        }
        public int OnFileSaveAsNotify2(string fileName)
        {
            return 0;
        }
        public int OnFileSaveAsNotify(string fileName)
        {
            return 0;
        }
        public int OnFileSaveNotify(string fileName)
        {
            return 0;
        }
        public int OnFileSavePostCancelNotify()
        {
            return 0;
        }
        public int OnFileSavePostNotify(int saveType, string fileName)
        {
            return 0;
        }
        public int OnFlipLoopNotify(object loop, object edge)
        {
            return 0;
        }
        /// <summary>
        /// Takes tableType as an int, while the assembly handler's version takes a string; neither
        /// is subscribed.
        /// </summary>
        public int OnInsertTableNotify(TableAnnotation annotation, int tableType, string tablePath)
        {
            return 0;
        }
        public int OnLightingDialogCreateNotify(object dialog)
        {
            return 0;
        }
        public int OnLoadFromStorageNotify()
        {
            return 0;
        }
        public int OnLoadFromStorageStoreNotify()
        {
            return 0;
        }
        public int OnModifyNotify()
        {
            return 0;
        }
        public int OnModifyTableNotify(TableAnnotation tableAnnotation, int tableType, int reason, int rowInfo, int columnInfo, string dataInfo)
        {
            return 0;
        }
        /// <summary>
        /// Carries no selection data; this is the same add-in call the assembly handler makes.
        /// </summary>
        public int OnNewSelectionNotify()
        {
            userAddin.OnNewSelection();
            return 0;
        }
        public int OnOpenDesignTableNotify(object designTable)
        {
            return 0;
        }
        public int OnPreRenameItemNotify(int entityType, string oldName, string newName)
        {
            return 0;
        }
        public int OnPromptBodiesToKeepNotify(object feature, ref object bodies)
        {
            return 0;
        }
        public int OnPublishTo3DPDFNotify(string path)
        {
            return 0;
        }
        public int OnRedoPostNotify()
        {
            return 0;
        }
        public int OnRedoPreNotify()
        {
            return 0;
        }
        public int OnRegenNotify()
        {
            return 0;
        }
        public int OnRegenPostNotify2(object stopFeature)
        {
            return 0;
        }
        public int OnRegenPostNotify()
        {
            return 0;
        }
        public int OnRenamedDocumentNotify(ref object renamedDocumentInterface)
        {
            return 0;
        }
        /// <summary>
        /// Not subscribed, so a rename in a part reaches the add-in through no call in this class.
        /// </summary>
        public int OnRenameItemNotify(int entityType, string oldName, string newName)
        {
            return 0;
        }
        public int OnSaveToStorageNotify()
        {
            return 0;
        }
        public int OnSaveToStorageStoreNotify()
        {
            return 0;
        }
        public int OnSensorAlertPreNotify(object sensorIn, int sensorAlertType)
        {
            return 0;
        }
        /// <summary>
        /// Forwards only the name of the feature whose sketch was solved, to an add-in method used
        /// only by parts here.
        /// </summary>
        public int OnSketchSolveNotify(string featureName)
        {
            this.userAddin.PartOnSketchSolve(featureName);
            return 0;
        }
        /// <summary>
        /// Feature suppression changes are not subscribed, so for parts they reach neither
        /// ComponentStateChange nor the add-in.
        /// </summary>
        public int OnSuppressionStateChangeNotify(Feature feature, int newSuppressionState, int previousSuppressionState, int configOption, ref object configNames)
        {
            return 0;
        }
        public int OnUndoPostNotify()
        {
            return 0;
        }
        public int OnUndoPreNotify()
        {
            return 0;
        }
        public int OnUnitsChangeNotify()
        {
            return 0;
        }
        public int OnUserSelectionPostNotify()
        {
            return 0;
        }
        public int OnUserSelectionPreNotify(int selType)
        {
            return 0;
        }
        public int OnViewNewNotify2(object viewBeingAdded)
        {
            return 0;
        }
        public int OnViewNewNotify()
        {
            return 0;
        }
        /// <summary>
        /// Not subscribed, so weldment cut list updates are ignored.
        /// </summary>
        public int OnWeldmentCutListUpdatePostNotify()
        {
            return 0;
        }

    }
}
