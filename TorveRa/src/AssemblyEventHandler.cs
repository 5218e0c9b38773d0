/*
 * Listens to a SolidWorks assembly document and forwards selected events to the add-in:
 * configuration changes, item adds, deletes and renames, body visibility, component moves, display
 * and visual changes, interference and selection. AttachEventHandlers subscribes fourteen handlers
 * and connects the model views. DetachEventHandlers removes the same set, disconnects the views
 * and drops the document from the add-in's OpenDocs. Component state, display and visual-property
 * events also pass the component's model to ComponentStateChange, which attaches a document
 * handler through the add-in when the model is resolved and not yet in OpenDocs. Destruction
 * clears the add-in and then detaches, and handlers that are not subscribed only return 0.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace TorveRa
{
    /// <summary>
    /// Handles events of one assembly; the base class holds the document, the add-in as userAddin
    /// and the view table.
    /// </summary>
    public class AssemblyEventHandler : DocumentEventHandler
    {
        /// <summary>
        /// The base document cast to AssemblyDoc in the constructor; the cast fails for a model
        /// that is not an assembly, so only assembly models may be passed in.
        /// </summary>
        AssemblyDoc doc;
        /// <summary>
        /// Same add-in object as the base userAddin; ComponentStateChange reads OpenDocs through
        /// this field while DetachEventHandlers goes through userAddin, so both work on one set.
        /// </summary>
        SwAddin swAddin;

        public AssemblyEventHandler(ModelDoc2 modDoc, SwAddin addin)
            : base(modDoc, addin)
        {
            doc = (AssemblyDoc)document;
            swAddin = addin;
        }

        /// <summary>
        /// Subscribes only the handlers that forward to the add-in; every event added here needs a
        /// matching removal in DetachEventHandlers, or the document keeps a delegate to this object
        /// after detach.
        /// </summary>
        public override bool AttachEventHandlers()
        {
            doc.ActiveConfigChangeNotify += OnActiveConfigChangeNotify;
            doc.ActiveConfigChangePostNotify += OnActiveConfigChangePostNotify;
            doc.AddItemNotify += OnAddItemNotify;
            doc.BodyVisibleChangeNotify += OnBodyVisibleChangeNotify;
            doc.ComponentDisplayStateChangeNotify += OnComponentDisplayStateChangeNotify;
            doc.ComponentMoveNotify2 += OnComponentMoveNotify2;
            // Both the newer and the older component-state events are subscribed, so one change
            // can reach ComponentStateChange twice; the OpenDocs check there decides whether a
            // model gets attached again.
            doc.ComponentStateChangeNotify2 += OnComponentStateChangeNotify2;
            doc.ComponentStateChangeNotify += OnComponentStateChangeNotify;
            doc.ComponentVisualPropertiesChangeNotify += OnComponentVisualPropertiesChangeNotify;
            doc.DeleteItemNotify += OnDeleteItemNotify;
            doc.DestroyNotify2 += OnDestroyNotify2;
            doc.InterferenceNotify += OnInterferenceNotify;
            doc.NewSelectionNotify += OnNewSelectionNotify;
            doc.RenameItemNotify += OnRenameItemNotify;
            // Views are connected after the document events, giving each current view a DocView
            // entry in the base table.
            ConnectModelViews();
            return true;
        }

        /// <summary>
        /// Also forgets the document in the add-in, so a later resolve can attach it again.
        /// </summary>
        public override bool DetachEventHandlers()
        {
            // Removes exactly the fourteen subscriptions made in AttachEventHandlers; a handler
            // left out here stays bound to the document.
            doc.ActiveConfigChangeNotify -= OnActiveConfigChangeNotify;
            doc.ActiveConfigChangePostNotify -= OnActiveConfigChangePostNotify;
            doc.AddItemNotify -= OnAddItemNotify;
            doc.BodyVisibleChangeNotify -= OnBodyVisibleChangeNotify;
            doc.ComponentDisplayStateChangeNotify -= OnComponentDisplayStateChangeNotify;
            doc.ComponentMoveNotify2 -= OnComponentMoveNotify2;
            doc.ComponentStateChangeNotify2 -= OnComponentStateChangeNotify2;
            doc.ComponentStateChangeNotify -= OnComponentStateChangeNotify;
            doc.ComponentVisualPropertiesChangeNotify -= OnComponentVisualPropertiesChangeNotify;
            doc.DeleteItemNotify -= OnDeleteItemNotify;
            doc.DestroyNotify2 -= OnDestroyNotify2;
            doc.InterferenceNotify -= OnInterferenceNotify;
            doc.NewSelectionNotify -= OnNewSelectionNotify;
            doc.RenameItemNotify -= OnRenameItemNotify;
            DisconnectModelViews();
            // OpenDocs.Remove is given the stored ModelDoc2, not the AssemblyDoc cast.
            userAddin.OpenDocs.Remove(document);
            return true;
        }

        /// <summary>
        /// Configuration changes are forwarded as two separate add-in calls, one before and one
        /// after; neither passes an argument.
        /// </summary>
        public int OnActiveConfigChangeNotify()
        {
            userAddin.AssemblyOnActiveConfigChange(); 
            return 0;
        }
        public int OnActiveConfigChangePostNotify()
        {
            userAddin.AssemblyOnActiveConfigChangePost();
            return 0;
        }
        /// <summary>
        /// Not subscribed in AttachEventHandlers, like every other handler here that only returns
        /// 0, so the assembly does not raise it on this object.
        /// </summary>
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
        /// The raw entity type is cast to swNotifyEntityType_e without a range check and passed on
        /// with the item name.
        /// </summary>
        public int OnAddItemNotify(int entityType, string itemName)
        {
            userAddin.AssemblyOnAddItem((swNotifyEntityType_e)entityType, itemName);
            return 0;
        }
        public int OnAddMatePostNotify()
        {
            return 0;
        }
        public int OnAssemblyElectricalDataUpdateNotify(int saveType)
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
        public int OnBeginInContextEditNotify(object docBeingEdited, int docType)
        {
            return 0;
        }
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
        public int OnCommandManagerTabActivatedPreNotify(int tabIndex, string tabName)
        {
            return 0;
        }
        public int OnComponentDisplayModeChangePostNotify(object component)
        {
            return 0;
        }
        public int OnComponentDisplayModeChangePreNotify(object component)
        {
            return 0;
        }
        /// <summary>
        /// Protected, unlike its neighbours, and not subscribed, so only this class or a subclass
        /// can call it.
        /// </summary>
        protected int OnComponentConfigurationChangeNotify(string componentName, string oldConfigurationName, string newConfigurationName)
        {
            return 0;
        }
        /// <summary>
        /// Reports the component's Name2 to the add-in, then treats its model as resolved through
        /// the one-argument ComponentStateChange, so an untracked model gets a handler attached; a
        /// null model attaches nothing.
        /// </summary>
        public int OnComponentDisplayStateChangeNotify(object swObject)
        {
            Component2 swModelComp = (Component2)swObject;
            ModelDoc2 swModel = (ModelDoc2)swModelComp.GetModelDoc();
            this.userAddin.AssemblyOnComponentDisplayStateChange(swModelComp.Name2);
            return this.ComponentStateChange(swModel);
        }
        /// <summary>
        /// The components array arrives by ref and is passed on as a plain object; this handler
        /// neither reads nor replaces it.
        /// </summary>
        public int OnComponentMoveNotify2(ref object components)
        {
            this.userAddin.AssemblyOnComponentMoveNotify2(components);
            return 0;
        }
        public int OnComponentMoveNotify()
        {
            return 0;
        }
        public int OnComponentReferredDisplayStateChangeNotify(object component, string componentName, int oldDSID, string oldName, int newDSID, string newName)
        {
            return 0;
        }
        public int OnComponentReorganizeNotify(string sourceName, string targetName)
        {
            return 0;
        }
        /// <summary>
        /// Maps suppression changes to add and delete notices: leaving swComponentSuppressed counts
        /// as adding the component, entering it counts as deleting. Example: old suppressed and new
        /// fully resolved calls AssemblyOnAddItem with CompName, then ComponentStateChange attaches
        /// a handler to the model. A change between two non-suppressed states sends no notice and
        /// only reaches ComponentStateChange.
        /// </summary>
        public int OnComponentStateChangeNotify2(object componentModel, string CompName, short oldCompState, short newCompState)
        {
            if (oldCompState == (short)swComponentSuppressionState_e.swComponentSuppressed && newCompState != (short)swComponentSuppressionState_e.swComponentSuppressed)
            {
                this.userAddin.AssemblyOnAddItem(swNotifyEntityType_e.swNotifyComponent, CompName);
            }
            else if (oldCompState != (short)swComponentSuppressionState_e.swComponentSuppressed && newCompState == (short)swComponentSuppressionState_e.swComponentSuppressed)
            {
                this.userAddin.AssemblyOnDeleteItem(swNotifyEntityType_e.swNotifyComponent, CompName);
            }
            return this.ComponentStateChange(componentModel, newCompState);
        }
        /// <summary>
        /// The older event carries no component name, so it skips the add and delete notices and
        /// only checks whether the new state needs a handler attached.
        /// </summary>
        public int OnComponentStateChangeNotify(object componentModel, short oldCompState, short newCompState)
        {
            return this.ComponentStateChange(componentModel, newCompState);
        }
        public int OnComponentVisibleChangeNotify()
        {
            return 0;
        }
        /// <summary>
        /// Ignores a null component; otherwise passes the component and its model to the add-in and
        /// then attaches a handler to the model if it is not yet tracked.
        /// </summary>
        public int OnComponentVisualPropertiesChangeNotify(object swObject)
        {
            if (swObject == null)
            {
                return 0;
            }
            Component2 swModelComp = (Component2)swObject;
            ModelDoc2 swModel = (ModelDoc2)swModelComp.GetModelDoc();
            this.userAddin.AssemblyOnComponentVisualPropertiesChange(swModelComp, swModel);
            return this.ComponentStateChange(swModel);
        }
        public int OnConfigurationChangeNotify(string configurationName, object swObject, int objectType, int changeType)
        {
            return 0;
        }
        public int OnDeleteCustomPropertyNotify(string propName, string configuration, string value, int valueType)
        {
            return 0;
        }
        /// <summary>
        /// Counterpart of OnAddItemNotify, with the same cast, forwarding to AssemblyOnDeleteItem.
        /// </summary>
        public int OnDeleteItemNotify(int entityType, string itemName)
        {
            userAddin.AssemblyOnDeleteItem((swNotifyEntityType_e)entityType, itemName);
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
        /// Clears the add-in's state before detaching; destroyType is not looked at, so every kind
        /// of destroy clears and detaches.
        /// </summary>
        public int OnDestroyNotify2(int destroyType)
        {
            this.userAddin.Clear();
            DetachEventHandlers();
            return 0;
        }
        /// <summary>
        /// Only DestroyNotify2 is subscribed; this older destroy handler is not, and does nothing.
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
        public int OnEndInContextEditNotify(object docBeingEdited, int docType)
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
        public int OnFeatureEditPreNotify(object feature)
        {
            return 0;
        }
        public int OnFeatureManagerFilterStringChangeNotify(string filterString)
        {
            return 0;
        }
        public int OnFeatureManagerTabActivatedNotify(int commandIndex, string tabName)
        {
            return 0;
        }
        public int OnFeatureManagerTabActivatedPreNotify(int commandIndex, string tabName)
        {
            return 0;
        }
        public int OnFeatureManagerTreeRebuildNotify()
        {
            return 0;
        }
        public int OnFeatureSketchEditPreNotify(object feature, object sketch)
        {
            return 0;
        }
        public int OnFileDropNotify(string fileName)
        {
            return 0;
        }
        public int OnFileDropPostNotify()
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
        public int OnInsertTableNotify(TableAnnotation annotation, string tableType, string templatePath)
        {
            return 0;
        }
        /// <summary>
        /// Only the component is forwarded; the face argument, passed by ref, is neither read nor
        /// changed.
        /// </summary>
        public int OnInterferenceNotify(ref object pComponent, ref object pFace)
        {
            this.userAddin.AssemblyOnInterferenceNotify(pComponent);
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
        public int OnModifyTableNotify(TableAnnotation annotation, int type, int reason, int rowInfo, int columnInfo, string dataInfo)
        {
            return 0;
        }
        /// <summary>
        /// Carries no selection data to the add-in.
        /// </summary>
        public int OnNewSelectionNotify()
        {
            userAddin.OnNewSelection();
            return 0;
        }
        public int OnOpenDesignTableNotify(object table)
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
        /// Forwards only the old and new names; entityType is dropped, so this call does not tell
        /// the add-in what kind of item was renamed.
        /// </summary>
        public int OnRenameItemNotify(int entityType, string oldName, string newName)
        {
            this.userAddin.AssemblyOnRenameItem(oldName, newName);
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
        public int OnSelectiveOpenPostNotify(string displayStateName, ref object selectedComponentNames)
        {
            return 0;
        }
        public int OnSensorAlertPreNotify(object sensor, int alertType)
        {
            return 0;
        }
        public int OnSketchSolveNotify(string featureName)
        {
            return 0;
        }
        public int OnSuppressionStateChangeNotify(Feature feature, int newState, int oldState, int configOption, ref object configNames)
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
        public int OnUserSelectionPreNotify(int selectionType)
        {
            return 0;
        }
        public int OnViewNewNotify2(object view)
        {
            return 0;
        }
        public int OnViewNewNotify()
        {
            return 0;
        }

        /// <summary>
        /// Attaches a document handler to the component's model when the new state is
        /// swComponentFullyResolved or swComponentResolved, the model is not null and OpenDocs does
        /// not already hold it; any other state, such as suppressed, does nothing. Returns 0 in
        /// every case.
        /// </summary>
        protected int ComponentStateChange(object componentModel, short newCompState)
        {
            // A null componentModel casts to null, which the checks below skip; a non-null object
            // that is not a ModelDoc2 throws here.
            ModelDoc2 swMdlComp = (ModelDoc2)componentModel;
            switch ((swComponentSuppressionState_e)newCompState)
            {
                case swComponentSuppressionState_e.swComponentFullyResolved:
                    if (swMdlComp != null & !this.swAddin.OpenDocs.Contains(swMdlComp))
                    {
                        this.swAddin.AttachModelDocEventHandler(swMdlComp);
                    }
                    break;
                // Same test and attach as the fully resolved case, so the two branches must be
                // changed together.
                case swComponentSuppressionState_e.swComponentResolved:
                    {
                        if (swMdlComp != null & !this.swAddin.OpenDocs.Contains(swMdlComp))
                        {
                            this.swAddin.AttachModelDocEventHandler(swMdlComp);
                        }
                        break;
                    }
            }//switch 
            return 0;
        }

        /// <summary>
        /// Passes swComponentResolved, so the switch always reaches an attach branch and only the
        /// null and OpenDocs checks decide; the inner return value is discarded and this overload
        /// returns 0 as well.
        /// </summary>
        protected int ComponentStateChange(object componentModel)
        {
            this.ComponentStateChange(componentModel, (int)swComponentSuppressionState_e.swComponentResolved);
            return 0;
        }
    }
}
