namespace KVM.GUI.Localization {

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("KVM.GUI.Localization.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        

        public static string Abort {
            get {
                return ResourceManager.GetString("Abort", resourceCulture);
            }
        }
        

        public static string AddNewGroup {
            get {
                return ResourceManager.GetString("AddNewGroup", resourceCulture);
            }
        }
        

        public static string AddToExtenderGroup {
            get {
                return ResourceManager.GetString("AddToExtenderGroup", resourceCulture);
            }
        }
        

        public static string AddToMHGroup {
            get {
                return ResourceManager.GetString("AddToMHGroup", resourceCulture);
            }
        }
        

        public static string AddUserButton {
            get {
                return ResourceManager.GetString("AddUserButton", resourceCulture);
            }
        }
        

        public static string AddUserConfirmPW {
            get {
                return ResourceManager.GetString("AddUserConfirmPW", resourceCulture);
            }
        }
        

        public static string AddUserGiveAdmin {
            get {
                return ResourceManager.GetString("AddUserGiveAdmin", resourceCulture);
            }
        }
        

        public static string AddUserName {
            get {
                return ResourceManager.GetString("AddUserName", resourceCulture);
            }
        }
        

        public static string AddUserPW {
            get {
                return ResourceManager.GetString("AddUserPW", resourceCulture);
            }
        }
        

        public static string AddUserRole {
            get {
                return ResourceManager.GetString("AddUserRole", resourceCulture);
            }
        }
        

        public static string ApplicationRestartInfoText {
            get {
                return ResourceManager.GetString("ApplicationRestartInfoText", resourceCulture);
            }
        }
        

        public static string ApplicationRestartRequired {
            get {
                return ResourceManager.GetString("ApplicationRestartRequired", resourceCulture);
            }
        }
        

        public static string AssociatedExtenders {
            get {
                return ResourceManager.GetString("AssociatedExtenders", resourceCulture);
            }
        }
        

        public static string AudioGainLocRem {
            get {
                return ResourceManager.GetString("AudioGainLocRem", resourceCulture);
            }
        }
        

        public static string AudioGainRemLoc {
            get {
                return ResourceManager.GetString("AudioGainRemLoc", resourceCulture);
            }
        }
        

        public static string AvailableExtenders {
            get {
                return ResourceManager.GetString("AvailableExtenders", resourceCulture);
            }
        }
        

        public static string AvailableLocalExtenders {
            get {
                return ResourceManager.GetString("AvailableLocalExtenders", resourceCulture);
            }
        }
        

        public static string BlinkAllStart {
            get {
                return ResourceManager.GetString("BlinkAllStart", resourceCulture);
            }
        }
        

        public static string BlinkAllStop {
            get {
                return ResourceManager.GetString("BlinkAllStop", resourceCulture);
            }
        }
        

        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        

        public static string Cancelling {
            get {
                return ResourceManager.GetString("Cancelling", resourceCulture);
            }
        }
        

        public static string CantConnect {
            get {
                return ResourceManager.GetString("CantConnect", resourceCulture);
            }
        }
        

        public static string CantConnectIncompatible {
            get {
                return ResourceManager.GetString("CantConnectIncompatible", resourceCulture);
            }
        }
        

        public static string CantConnectMxUvx {
            get {
                return ResourceManager.GetString("CantConnectMxUvx", resourceCulture);
            }
        }
        

        public static string CantConnectUvxMv {
            get {
                return ResourceManager.GetString("CantConnectUvxMv", resourceCulture);
            }
        }
        

        public static string ChangeLayout {
            get {
                return ResourceManager.GetString("ChangeLayout", resourceCulture);
            }
        }
        

        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        

        public static string CollapseAll {
            get {
                return ResourceManager.GetString("CollapseAll", resourceCulture);
            }
        }
        

        public static string Connect {
            get {
                return ResourceManager.GetString("Connect", resourceCulture);
            }
        }
        

        public static string Connected {
            get {
                return ResourceManager.GetString("Connected", resourceCulture);
            }
        }
        

        public static string CreatedAdminUserMessage {
            get {
                return ResourceManager.GetString("CreatedAdminUserMessage", resourceCulture);
            }
        }
        

        public static string CreatedUserMessage {
            get {
                return ResourceManager.GetString("CreatedUserMessage", resourceCulture);
            }
        }
        

        public static string CreatedUserRoleMessage {
            get {
                return ResourceManager.GetString("CreatedUserRoleMessage", resourceCulture);
            }
        }
        

        public static string CreateNewExtenderButton {
            get {
                return ResourceManager.GetString("CreateNewExtenderButton", resourceCulture);
            }
        }
        

        public static string CreateNewUserRole {
            get {
                return ResourceManager.GetString("CreateNewUserRole", resourceCulture);
            }
        }
        

        public static string CreateScenario {
            get {
                return ResourceManager.GetString("CreateScenario", resourceCulture);
            }
        }
        

        public static string CreateUsergroup {
            get {
                return ResourceManager.GetString("CreateUsergroup", resourceCulture);
            }
        }
        

        public static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        

        public static string DeleteExtenderGroup {
            get {
                return ResourceManager.GetString("DeleteExtenderGroup", resourceCulture);
            }
        }
        

        public static string DeleteGroup {
            get {
                return ResourceManager.GetString("DeleteGroup", resourceCulture);
            }
        }
        

        public static string DeleteUserErrorMessage {
            get {
                return ResourceManager.GetString("DeleteUserErrorMessage", resourceCulture);
            }
        }
        

        public static string DeleteUsergroup {
            get {
                return ResourceManager.GetString("DeleteUsergroup", resourceCulture);
            }
        }
        

        public static string DeleteUserRole {
            get {
                return ResourceManager.GetString("DeleteUserRole", resourceCulture);
            }
        }
        

        public static string DeleteUserRoleStillUsedByUsersMessage {
            get {
                return ResourceManager.GetString("DeleteUserRoleStillUsedByUsersMessage", resourceCulture);
            }
        }
        

        public static string DeleteUserRoleSuccessMessage {
            get {
                return ResourceManager.GetString("DeleteUserRoleSuccessMessage", resourceCulture);
            }
        }
        

        public static string DeleteUserSuccessMessage {
            get {
                return ResourceManager.GetString("DeleteUserSuccessMessage", resourceCulture);
            }
        }
        

        public static string DelMHGroup {
            get {
                return ResourceManager.GetString("DelMHGroup", resourceCulture);
            }
        }
        

        public static string DiscardChanges {
            get {
                return ResourceManager.GetString("DiscardChanges", resourceCulture);
            }
        }
        

        public static string DiscardChangesDesc {
            get {
                return ResourceManager.GetString("DiscardChangesDesc", resourceCulture);
            }
        }
        

        public static string Disconnect {
            get {
                return ResourceManager.GetString("Disconnect", resourceCulture);
            }
        }
        

        public static string DisconnectAll {
            get {
                return ResourceManager.GetString("DisconnectAll", resourceCulture);
            }
        }
        

        public static string Disconnected {
            get {
                return ResourceManager.GetString("Disconnected", resourceCulture);
            }
        }
        

        public static string EditScenario {
            get {
                return ResourceManager.GetString("EditScenario", resourceCulture);
            }
        }
        

        public static string EditUserRole {
            get {
                return ResourceManager.GetString("EditUserRole", resourceCulture);
            }
        }
        

        public static string EditUserRoleValidationErrorMessage {
            get {
                return ResourceManager.GetString("EditUserRoleValidationErrorMessage", resourceCulture);
            }
        }
        

        public static string EIDev {
            get {
                return ResourceManager.GetString("EIDev", resourceCulture);
            }
        }
        

        public static string EIFW {
            get {
                return ResourceManager.GetString("EIFW", resourceCulture);
            }
        }
        

        public static string EIID {
            get {
                return ResourceManager.GetString("EIID", resourceCulture);
            }
        }
        

        public static string EIIsBlinking {
            get {
                return ResourceManager.GetString("EIIsBlinking", resourceCulture);
            }
        }
        

        public static string EIName {
            get {
                return ResourceManager.GetString("EIName", resourceCulture);
            }
        }
        

        public static string EIType {
            get {
                return ResourceManager.GetString("EIType", resourceCulture);
            }
        }
        

        public static string Enabled {
            get {
                return ResourceManager.GetString("Enabled", resourceCulture);
            }
        }
        

        public static string EnableUSB2ShareMode {
            get {
                return ResourceManager.GetString("EnableUSB2ShareMode", resourceCulture);
            }
        }
        

        public static string EnableUSBHIDShareMode {
            get {
                return ResourceManager.GetString("EnableUSBHIDShareMode", resourceCulture);
            }
        }
        

        public static string EnterFullscreen {
            get {
                return ResourceManager.GetString("EnterFullscreen", resourceCulture);
            }
        }
        

        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        

        public static string ExpandAll {
            get {
                return ResourceManager.GetString("ExpandAll", resourceCulture);
            }
        }
        

        public static string Export {
            get {
                return ResourceManager.GetString("Export", resourceCulture);
            }
        }
        

        public static string Extender {
            get {
                return ResourceManager.GetString("Extender", resourceCulture);
            }
        }
        

        public static string ExtenderConnectToWindowDescriptionText {
            get {
                return ResourceManager.GetString("ExtenderConnectToWindowDescriptionText", resourceCulture);
            }
        }
        

        public static string ExtenderConnectToWindowTitle {
            get {
                return ResourceManager.GetString("ExtenderConnectToWindowTitle", resourceCulture);
            }
        }
        

        public static string ExtenderGroup {
            get {
                return ResourceManager.GetString("ExtenderGroup", resourceCulture);
            }
        }
        

        public static string ExtenderGroupEdit {
            get {
                return ResourceManager.GetString("ExtenderGroupEdit", resourceCulture);
            }
        }
        

        public static string ExtenderGroupMembers {
            get {
                return ResourceManager.GetString("ExtenderGroupMembers", resourceCulture);
            }
        }
        

        public static string ExtenderGroupName {
            get {
                return ResourceManager.GetString("ExtenderGroupName", resourceCulture);
            }
        }
        

        public static string ExtenderGroups {
            get {
                return ResourceManager.GetString("ExtenderGroups", resourceCulture);
            }
        }
        

        public static string ExtenderGroupsEdit {
            get {
                return ResourceManager.GetString("ExtenderGroupsEdit", resourceCulture);
            }
        }
        

        public static string ExtenderInformation {
            get {
                return ResourceManager.GetString("ExtenderInformation", resourceCulture);
            }
        }
        

        public static string ExtenderKindLocal {
            get {
                return ResourceManager.GetString("ExtenderKindLocal", resourceCulture);
            }
        }
        

        public static string ExtenderKindRemote {
            get {
                return ResourceManager.GetString("ExtenderKindRemote", resourceCulture);
            }
        }
        

        public static string ExtenderManagerBindingAdd {
            get {
                return ResourceManager.GetString("ExtenderManagerBindingAdd", resourceCulture);
            }
        }
        

        public static string ExtenderManagerBindingAssociatedExt {
            get {
                return ResourceManager.GetString("ExtenderManagerBindingAssociatedExt", resourceCulture);
            }
        }
        

        public static string ExtenderManagerBindingAvailableExt {
            get {
                return ResourceManager.GetString("ExtenderManagerBindingAvailableExt", resourceCulture);
            }
        }
        

        public static string ExtenderManagerBindingHeaderLabel {
            get {
                return ResourceManager.GetString("ExtenderManagerBindingHeaderLabel", resourceCulture);
            }
        }
        

        public static string ExtenderManagerBindingRemove {
            get {
                return ResourceManager.GetString("ExtenderManagerBindingRemove", resourceCulture);
            }
        }
        

        public static string ExtenderManagerBindingSubmit {
            get {
                return ResourceManager.GetString("ExtenderManagerBindingSubmit", resourceCulture);
            }
        }
        

        public static string ExtenderSettingAdditionalInformation {
            get {
                return ResourceManager.GetString("ExtenderSettingAdditionalInformation", resourceCulture);
            }
        }
        

        public static string ExtenderSettingID {
            get {
                return ResourceManager.GetString("ExtenderSettingID", resourceCulture);
            }
        }
        

        public static string ExtenderSettingName {
            get {
                return ResourceManager.GetString("ExtenderSettingName", resourceCulture);
            }
        }
        

        public static string ExtenderSettingPartner {
            get {
                return ResourceManager.GetString("ExtenderSettingPartner", resourceCulture);
            }
        }
        

        public static string ExtenderSettings {
            get {
                return ResourceManager.GetString("ExtenderSettings", resourceCulture);
            }
        }
        

        public static string ExtenderSettingsDDC {
            get {
                return ResourceManager.GetString("ExtenderSettingsDDC", resourceCulture);
            }
        }
        

        public static string ExtenderSettingsInfo {
            get {
                return ResourceManager.GetString("ExtenderSettingsInfo", resourceCulture);
            }
        }
        

        public static string ExtenderSettingsInterpacketGap {
            get {
                return ResourceManager.GetString("ExtenderSettingsInterpacketGap", resourceCulture);
            }
        }
        

        public static string ExtenderSettingsLocal {
            get {
                return ResourceManager.GetString("ExtenderSettingsLocal", resourceCulture);
            }
        }
        

        public static string ExtenderSettingsRemote {
            get {
                return ResourceManager.GetString("ExtenderSettingsRemote", resourceCulture);
            }
        }
        

        public static string ExtenderSettingsSaveBitmap {
            get {
                return ResourceManager.GetString("ExtenderSettingsSaveBitmap", resourceCulture);
            }
        }
        

        public static string ExtenderSettingsSetName {
            get {
                return ResourceManager.GetString("ExtenderSettingsSetName", resourceCulture);
            }
        }
        

        public static string ExtenderSettingState {
            get {
                return ResourceManager.GetString("ExtenderSettingState", resourceCulture);
            }
        }
        

        public static string ExtenderSettingVersionUI {
            get {
                return ResourceManager.GetString("ExtenderSettingVersionUI", resourceCulture);
            }
        }
        

        public static string ExtenderShareWithWindowDescriptionText {
            get {
                return ResourceManager.GetString("ExtenderShareWithWindowDescriptionText", resourceCulture);
            }
        }
        

        public static string ExtenderShareWithWindowTitle {
            get {
                return ResourceManager.GetString("ExtenderShareWithWindowTitle", resourceCulture);
            }
        }
        

        public static string ExternderSettingsDefPrevRes {
            get {
                return ResourceManager.GetString("ExternderSettingsDefPrevRes", resourceCulture);
            }
        }
        

        public static string FavAddButton {
            get {
                return ResourceManager.GetString("FavAddButton", resourceCulture);
            }
        }
        

        public static string FavDevice {
            get {
                return ResourceManager.GetString("FavDevice", resourceCulture);
            }
        }
        

        public static string FavID {
            get {
                return ResourceManager.GetString("FavID", resourceCulture);
            }
        }
        

        public static string FavIndex {
            get {
                return ResourceManager.GetString("FavIndex", resourceCulture);
            }
        }
        

        public static string FavName {
            get {
                return ResourceManager.GetString("FavName", resourceCulture);
            }
        }
        

        public static string FavouriteExtenders {
            get {
                return ResourceManager.GetString("FavouriteExtenders", resourceCulture);
            }
        }
        

        public static string FavProduct {
            get {
                return ResourceManager.GetString("FavProduct", resourceCulture);
            }
        }
        

        public static string FavRemoveButton {
            get {
                return ResourceManager.GetString("FavRemoveButton", resourceCulture);
            }
        }
        

        public static string FavStatus {
            get {
                return ResourceManager.GetString("FavStatus", resourceCulture);
            }
        }
        

        public static string FavType {
            get {
                return ResourceManager.GetString("FavType", resourceCulture);
            }
        }
        

        public static string FormMonitor {
            get {
                return ResourceManager.GetString("FormMonitor", resourceCulture);
            }
        }
        

        public static string FormPassword {
            get {
                return ResourceManager.GetString("FormPassword", resourceCulture);
            }
        }
        

        public static string FormResolution {
            get {
                return ResourceManager.GetString("FormResolution", resourceCulture);
            }
        }
        

        public static string FormSource {
            get {
                return ResourceManager.GetString("FormSource", resourceCulture);
            }
        }
        

        public static string FormUser {
            get {
                return ResourceManager.GetString("FormUser", resourceCulture);
            }
        }
        

        public static string FullResolutionZoom {
            get {
                return ResourceManager.GetString("FullResolutionZoom", resourceCulture);
            }
        }
        

        public static string General {
            get {
                return ResourceManager.GetString("General", resourceCulture);
            }
        }
        

        public static string GetEdid {
            get {
                return ResourceManager.GetString("GetEdid", resourceCulture);
            }
        }
        

        public static string GetPreview {
            get {
                return ResourceManager.GetString("GetPreview", resourceCulture);
            }
        }
        

        public static string GlobalSettings {
            get {
                return ResourceManager.GetString("GlobalSettings", resourceCulture);
            }
        }
        

        public static string GoToMouseglideSwitch {
            get {
                return ResourceManager.GetString("GoToMouseglideSwitch", resourceCulture);
            }
        }
        

        public static string GridPreview {
            get {
                return ResourceManager.GetString("GridPreview", resourceCulture);
            }
        }
        

        public static string Height {
            get {
                return ResourceManager.GetString("Height", resourceCulture);
            }
        }
        

        public static string Import {
            get {
                return ResourceManager.GetString("Import", resourceCulture);
            }
        }
        

        public static string Index {
            get {
                return ResourceManager.GetString("Index", resourceCulture);
            }
        }
        

        public static string Info {
            get {
                return ResourceManager.GetString("Info", resourceCulture);
            }
        }
        

        public static string InfoAdress {
            get {
                return ResourceManager.GetString("InfoAdress", resourceCulture);
            }
        }
        

        public static string InfoAlerts {
            get {
                return ResourceManager.GetString("InfoAlerts", resourceCulture);
            }
        }
        

        public static string InfoDDC {
            get {
                return ResourceManager.GetString("InfoDDC", resourceCulture);
            }
        }
        

        public static string InfoDevice {
            get {
                return ResourceManager.GetString("InfoDevice", resourceCulture);
            }
        }
        

        public static string InfoFWVer {
            get {
                return ResourceManager.GetString("InfoFWVer", resourceCulture);
            }
        }
        

        public static string InfoID {
            get {
                return ResourceManager.GetString("InfoID", resourceCulture);
            }
        }
        

        public static string InfoName {
            get {
                return ResourceManager.GetString("InfoName", resourceCulture);
            }
        }
        

        public static string InfoProduct {
            get {
                return ResourceManager.GetString("InfoProduct", resourceCulture);
            }
        }
        

        public static string InfoRS232 {
            get {
                return ResourceManager.GetString("InfoRS232", resourceCulture);
            }
        }
        

        public static string InfoSavedFW {
            get {
                return ResourceManager.GetString("InfoSavedFW", resourceCulture);
            }
        }
        

        public static string InfoSound {
            get {
                return ResourceManager.GetString("InfoSound", resourceCulture);
            }
        }
        

        public static string InfoStaticPartner {
            get {
                return ResourceManager.GetString("InfoStaticPartner", resourceCulture);
            }
        }
        

        public static string InfoStatus {
            get {
                return ResourceManager.GetString("InfoStatus", resourceCulture);
            }
        }
        

        public static string InfoSwitch {
            get {
                return ResourceManager.GetString("InfoSwitch", resourceCulture);
            }
        }
        

        public static string InfoType {
            get {
                return ResourceManager.GetString("InfoType", resourceCulture);
            }
        }
        

        public static string InfoUpdateSettings {
            get {
                return ResourceManager.GetString("InfoUpdateSettings", resourceCulture);
            }
        }
        

        public static string InfoUpdateStatus {
            get {
                return ResourceManager.GetString("InfoUpdateStatus", resourceCulture);
            }
        }
        

        public static string InfoUSBMem {
            get {
                return ResourceManager.GetString("InfoUSBMem", resourceCulture);
            }
        }
        

        public static string InfoVGA {
            get {
                return ResourceManager.GetString("InfoVGA", resourceCulture);
            }
        }
        

        public static string KVM_GUI_Enumerations_ExtendersViewLayoutType_Grid {
            get {
                return ResourceManager.GetString("KVM.GUI.Enumerations.ExtendersViewLayoutType_Grid", resourceCulture);
            }
        }
        

        public static string KVM_GUI_Enumerations_ExtendersViewLayoutType_List {
            get {
                return ResourceManager.GetString("KVM.GUI.Enumerations.ExtendersViewLayoutType_List", resourceCulture);
            }
        }
        

        public static string KVM_GUI_Enumerations_ExtendersViewLayoutType_Tree {
            get {
                return ResourceManager.GetString("KVM.GUI.Enumerations.ExtendersViewLayoutType_Tree", resourceCulture);
            }
        }
        

        public static string KVM_GUI_Model_ExtenderState_Connected {
            get {
                return ResourceManager.GetString("KVM.GUI.Model.ExtenderState_Connected", resourceCulture);
            }
        }
        

        public static string KVM_GUI_Model_ExtenderState_Deleted {
            get {
                return ResourceManager.GetString("KVM.GUI.Model.ExtenderState_Deleted", resourceCulture);
            }
        }
        

        public static string KVM_GUI_Model_ExtenderState_Disconnected {
            get {
                return ResourceManager.GetString("KVM.GUI.Model.ExtenderState_Disconnected", resourceCulture);
            }
        }
        

        public static string KVM_GUI_Model_ExtenderState_Free {
            get {
                return ResourceManager.GetString("KVM.GUI.Model.ExtenderState_Free", resourceCulture);
            }
        }
        

        public static string KVM_GUI_Model_ExtenderState_IncompatibleFWVersion {
            get {
                return ResourceManager.GetString("KVM.GUI.Model.ExtenderState_IncompatibleFWVersion", resourceCulture);
            }
        }
        

        public static string KVM_GUI_Model_ExtenderState_Passive {
            get {
                return ResourceManager.GetString("KVM.GUI.Model.ExtenderState_Passive", resourceCulture);
            }
        }
        

        public static string KVM_GUI_Model_ExtenderState_Sharing {
            get {
                return ResourceManager.GetString("KVM.GUI.Model.ExtenderState_Sharing", resourceCulture);
            }
        }
        

        public static string KVM_GUI_Model_ExtenderState_StaticPartner {
            get {
                return ResourceManager.GetString("KVM.GUI.Model.ExtenderState_StaticPartner", resourceCulture);
            }
        }
        

        public static string KVM_Protocol_Classes_MultiheadGroup_MultiheadGroupType_Local {
            get {
                return ResourceManager.GetString("KVM.Protocol.Classes.MultiheadGroup+MultiheadGroupType_Local", resourceCulture);
            }
        }
        

        public static string KVM_Protocol_Classes_MultiheadGroup_MultiheadGroupType_Remote {
            get {
                return ResourceManager.GetString("KVM.Protocol.Classes.MultiheadGroup+MultiheadGroupType_Remote", resourceCulture);
            }
        }
        

        public static string KVM_Protocol_EnumCollection_DDCSetting_Missing {
            get {
                return ResourceManager.GetString("KVM.Protocol.EnumCollection.DDCSetting_Missing", resourceCulture);
            }
        }
        

        public static string KVM_Protocol_EnumCollection_DisplayState_DVI {
            get {
                return ResourceManager.GetString("KVM.Protocol.EnumCollection.DisplayState_DVI", resourceCulture);
            }
        }
        

        public static string KVM_Protocol_EnumCollection_DisplayState_VGA {
            get {
                return ResourceManager.GetString("KVM.Protocol.EnumCollection.DisplayState_VGA", resourceCulture);
            }
        }
        

        public static string KVM_Protocol_ProductType_MX_Copper {
            get {
                return ResourceManager.GetString("KVM.Protocol.ProductType_MX_Copper", resourceCulture);
            }
        }
        

        public static string KVM_Protocol_ProductType_MX_Fibre {
            get {
                return ResourceManager.GetString("KVM.Protocol.ProductType_MX_Fibre", resourceCulture);
            }
        }
        

        public static string KVM_Protocol_ProductType_UNKNOWN {
            get {
                return ResourceManager.GetString("KVM.Protocol.ProductType_UNKNOWN", resourceCulture);
            }
        }
        

        public static string KVM_Protocol_UpdateTarget_UNKNOWN {
            get {
                return ResourceManager.GetString("KVM.Protocol.UpdateTarget_UNKNOWN", resourceCulture);
            }
        }
        

        public static string LeaveFullscreen {
            get {
                return ResourceManager.GetString("LeaveFullscreen", resourceCulture);
            }
        }
        

        public static string Load {
            get {
                return ResourceManager.GetString("Load", resourceCulture);
            }
        }
        

        public static string LoadGeneralSettings {
            get {
                return ResourceManager.GetString("LoadGeneralSettings", resourceCulture);
            }
        }
        

        public static string LoadingNextExtender {
            get {
                return ResourceManager.GetString("LoadingNextExtender", resourceCulture);
            }
        }
        

        public static string LoadNetworkSettings {
            get {
                return ResourceManager.GetString("LoadNetworkSettings", resourceCulture);
            }
        }
        

        public static string Local {
            get {
                return ResourceManager.GetString("Local", resourceCulture);
            }
        }
        

        public static string Locals {
            get {
                return ResourceManager.GetString("Locals", resourceCulture);
            }
        }
        

        public static string LockEdid {
            get {
                return ResourceManager.GetString("LockEdid", resourceCulture);
            }
        }
        

        public static string Login {
            get {
                return ResourceManager.GetString("Login", resourceCulture);
            }
        }
        

        public static string LoginErrorMessage {
            get {
                return ResourceManager.GetString("LoginErrorMessage", resourceCulture);
            }
        }
        

        public static string LoginPassword {
            get {
                return ResourceManager.GetString("LoginPassword", resourceCulture);
            }
        }
        

        public static string LoginUserName {
            get {
                return ResourceManager.GetString("LoginUserName", resourceCulture);
            }
        }
        

        public static string Logout {
            get {
                return ResourceManager.GetString("Logout", resourceCulture);
            }
        }
        

        public static string MC {
            get {
                return ResourceManager.GetString("MC", resourceCulture);
            }
        }
        

        public static string MemberCount {
            get {
                return ResourceManager.GetString("MemberCount", resourceCulture);
            }
        }
        

        public static string MemberOfMultiheadGroup {
            get {
                return ResourceManager.GetString("MemberOfMultiheadGroup", resourceCulture);
            }
        }
        

        public static string MGSAddExtender {
            get {
                return ResourceManager.GetString("MGSAddExtender", resourceCulture);
            }
        }
        

        public static string MGSAssociateExtenders {
            get {
                return ResourceManager.GetString("MGSAssociateExtenders", resourceCulture);
            }
        }
        

        public static string MGSCreateConfig {
            get {
                return ResourceManager.GetString("MGSCreateConfig", resourceCulture);
            }
        }
        

        public static string MGSDelConfig {
            get {
                return ResourceManager.GetString("MGSDelConfig", resourceCulture);
            }
        }
        

        public static string MGSDeleteConfirmationMessage {
            get {
                return ResourceManager.GetString("MGSDeleteConfirmationMessage", resourceCulture);
            }
        }
        

        public static string MGSDragNDropExtenders {
            get {
                return ResourceManager.GetString("MGSDragNDropExtenders", resourceCulture);
            }
        }
        

        public static string MGSEditConfig {
            get {
                return ResourceManager.GetString("MGSEditConfig", resourceCulture);
            }
        }
        

        public static string MGSExtConfig {
            get {
                return ResourceManager.GetString("MGSExtConfig", resourceCulture);
            }
        }
        

        public static string MGSExtenderCount {
            get {
                return ResourceManager.GetString("MGSExtenderCount", resourceCulture);
            }
        }
        

        public static string MGSRemoveExtender {
            get {
                return ResourceManager.GetString("MGSRemoveExtender", resourceCulture);
            }
        }
        

        public static string MGSSaveAssociatedExtenders {
            get {
                return ResourceManager.GetString("MGSSaveAssociatedExtenders", resourceCulture);
            }
        }
        

        public static string MGSSaveExtConfig {
            get {
                return ResourceManager.GetString("MGSSaveExtConfig", resourceCulture);
            }
        }
        

        public static string MGSUsbAlreadyUsed {
            get {
                return ResourceManager.GetString("MGSUsbAlreadyUsed", resourceCulture);
            }
        }
        

        public static string MGSWarnNoUsb {
            get {
                return ResourceManager.GetString("MGSWarnNoUsb", resourceCulture);
            }
        }
        

        public static string MHAvailableExtenders {
            get {
                return ResourceManager.GetString("MHAvailableExtenders", resourceCulture);
            }
        }
        

        public static string MHCreateNew {
            get {
                return ResourceManager.GetString("MHCreateNew", resourceCulture);
            }
        }
        

        public static string MHCreateNewErrorMessage {
            get {
                return ResourceManager.GetString("MHCreateNewErrorMessage", resourceCulture);
            }
        }
        

        public static string MHExtenderCount {
            get {
                return ResourceManager.GetString("MHExtenderCount", resourceCulture);
            }
        }
        

        public static string MHGroupEdit {
            get {
                return ResourceManager.GetString("MHGroupEdit", resourceCulture);
            }
        }
        

        public static string MHName {
            get {
                return ResourceManager.GetString("MHName", resourceCulture);
            }
        }
        

        public static string MHNr {
            get {
                return ResourceManager.GetString("MHNr", resourceCulture);
            }
        }
        

        public static string MHRemoveSP {
            get {
                return ResourceManager.GetString("MHRemoveSP", resourceCulture);
            }
        }
        

        public static string MHSelectSP {
            get {
                return ResourceManager.GetString("MHSelectSP", resourceCulture);
            }
        }
        

        public static string MHSelectStaticPartnerWindowDescriptionText {
            get {
                return ResourceManager.GetString("MHSelectStaticPartnerWindowDescriptionText", resourceCulture);
            }
        }
        

        public static string MHSelectStaticPartnerWindowTitle {
            get {
                return ResourceManager.GetString("MHSelectStaticPartnerWindowTitle", resourceCulture);
            }
        }
        

        public static string MHStaticPartner {
            get {
                return ResourceManager.GetString("MHStaticPartner", resourceCulture);
            }
        }
        

        public static string MHType {
            get {
                return ResourceManager.GetString("MHType", resourceCulture);
            }
        }
        

        public static string MonitorSync {
            get {
                return ResourceManager.GetString("MonitorSync", resourceCulture);
            }
        }
        

        public static string MulticastSharing {
            get {
                return ResourceManager.GetString("MulticastSharing", resourceCulture);
            }
        }
        

        public static string MultiheadGroup {
            get {
                return ResourceManager.GetString("MultiheadGroup", resourceCulture);
            }
        }
        

        public static string MultiheadGroups {
            get {
                return ResourceManager.GetString("MultiheadGroups", resourceCulture);
            }
        }
        

        public static string MultiSelectExtenderDevice {
            get {
                return ResourceManager.GetString("MultiSelectExtenderDevice", resourceCulture);
            }
        }
        

        public static string MultiSelectExtenderFW {
            get {
                return ResourceManager.GetString("MultiSelectExtenderFW", resourceCulture);
            }
        }
        

        public static string MultiSelectExtenderID {
            get {
                return ResourceManager.GetString("MultiSelectExtenderID", resourceCulture);
            }
        }
        

        public static string MultiSelectExtenderName {
            get {
                return ResourceManager.GetString("MultiSelectExtenderName", resourceCulture);
            }
        }
        

        public static string MultiSelectExtenderProduct {
            get {
                return ResourceManager.GetString("MultiSelectExtenderProduct", resourceCulture);
            }
        }
        

        public static string MultiSelectExtenderStatus {
            get {
                return ResourceManager.GetString("MultiSelectExtenderStatus", resourceCulture);
            }
        }
        

        public static string MultiSelectExtenderType {
            get {
                return ResourceManager.GetString("MultiSelectExtenderType", resourceCulture);
            }
        }
        

        public static string MultiviewCommanderInformation {
            get {
                return ResourceManager.GetString("MultiviewCommanderInformation", resourceCulture);
            }
        }
        

        public static string MvHighlightEnabled {
            get {
                return ResourceManager.GetString("MvHighlightEnabled", resourceCulture);
            }
        }
        

        public static string MvHighlightOnMouseMove {
            get {
                return ResourceManager.GetString("MvHighlightOnMouseMove", resourceCulture);
            }
        }
        

        public static string MvHighlightOnViewChange {
            get {
                return ResourceManager.GetString("MvHighlightOnViewChange", resourceCulture);
            }
        }
        

        public static string MvHighlightTransparent {
            get {
                return ResourceManager.GetString("MvHighlightTransparent", resourceCulture);
            }
        }
        

        public static string MvWarningHeader {
            get {
                return ResourceManager.GetString("MvWarningHeader", resourceCulture);
            }
        }
        

        public static string MvWrongFeatureMessage {
            get {
                return ResourceManager.GetString("MvWrongFeatureMessage", resourceCulture);
            }
        }
        

        public static string MX {
            get {
                return ResourceManager.GetString("MX", resourceCulture);
            }
        }
        

        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        

        public static string NetworkSettings {
            get {
                return ResourceManager.GetString("NetworkSettings", resourceCulture);
            }
        }
        

        public static string NetworkSettingsConnectExtenderMessage {
            get {
                return ResourceManager.GetString("NetworkSettingsConnectExtenderMessage", resourceCulture);
            }
        }
        

        public static string NetworkSettingsLoadMessage {
            get {
                return ResourceManager.GetString("NetworkSettingsLoadMessage", resourceCulture);
            }
        }
        

        public static string NewUser {
            get {
                return ResourceManager.GetString("NewUser", resourceCulture);
            }
        }
        

        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        

        public static string NotConnected {
            get {
                return ResourceManager.GetString("NotConnected", resourceCulture);
            }
        }
        

        public static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }
        

        public static string OpenConnectionFile {
            get {
                return ResourceManager.GetString("OpenConnectionFile", resourceCulture);
            }
        }
        

        public static string OpenScenarioFile {
            get {
                return ResourceManager.GetString("OpenScenarioFile", resourceCulture);
            }
        }
        

        public static string OpenSettings {
            get {
                return ResourceManager.GetString("OpenSettings", resourceCulture);
            }
        }
        

        public static string OptionsUnlocked {
            get {
                return ResourceManager.GetString("OptionsUnlocked", resourceCulture);
            }
        }
        

        public static string ParentExtenderGroupTest {
            get {
                return ResourceManager.GetString("ParentExtenderGroupTest", resourceCulture);
            }
        }
        

        public static string Participants {
            get {
                return ResourceManager.GetString("Participants", resourceCulture);
            }
        }
        

        public static string PartnerUnknown {
            get {
                return ResourceManager.GetString("PartnerUnknown", resourceCulture);
            }
        }
        

        public static string Passive {
            get {
                return ResourceManager.GetString("Passive", resourceCulture);
            }
        }
        

        public static string PowerSaveMode {
            get {
                return ResourceManager.GetString("PowerSaveMode", resourceCulture);
            }
        }
        

        public static string PreviewAutoRefresh {
            get {
                return ResourceManager.GetString("PreviewAutoRefresh", resourceCulture);
            }
        }
        

        public static string ProtocolVersion {
            get {
                return ResourceManager.GetString("ProtocolVersion", resourceCulture);
            }
        }
        

        public static string ReadyForConnection {
            get {
                return ResourceManager.GetString("ReadyForConnection", resourceCulture);
            }
        }
        

        public static string RebootDevice {
            get {
                return ResourceManager.GetString("RebootDevice", resourceCulture);
            }
        }
        

        public static string Refresh {
            get {
                return ResourceManager.GetString("Refresh", resourceCulture);
            }
        }
        

        public static string RefreshAll {
            get {
                return ResourceManager.GetString("RefreshAll", resourceCulture);
            }
        }
        

        public static string RefreshOnlyInactiv {
            get {
                return ResourceManager.GetString("RefreshOnlyInactiv", resourceCulture);
            }
        }
        

        public static string RemFromMHGroup {
            get {
                return ResourceManager.GetString("RemFromMHGroup", resourceCulture);
            }
        }
        

        public static string Remote {
            get {
                return ResourceManager.GetString("Remote", resourceCulture);
            }
        }
        

        public static string Remotes {
            get {
                return ResourceManager.GetString("Remotes", resourceCulture);
            }
        }
        

        public static string Remove {
            get {
                return ResourceManager.GetString("Remove", resourceCulture);
            }
        }
        

        public static string RemoveFromExtenderGroup {
            get {
                return ResourceManager.GetString("RemoveFromExtenderGroup", resourceCulture);
            }
        }
        

        public static string RemoveStaticPartner {
            get {
                return ResourceManager.GetString("RemoveStaticPartner", resourceCulture);
            }
        }
        

        public static string RemoveUserButton {
            get {
                return ResourceManager.GetString("RemoveUserButton", resourceCulture);
            }
        }
        

        public static string RenamedAllExtenders {
            get {
                return ResourceManager.GetString("RenamedAllExtenders", resourceCulture);
            }
        }
        

        public static string ResetPacketCounter {
            get {
                return ResourceManager.GetString("ResetPacketCounter", resourceCulture);
            }
        }
        

        public static string ResetToDefaultMsgBox {
            get {
                return ResourceManager.GetString("ResetToDefaultMsgBox", resourceCulture);
            }
        }
        

        public static string ResetToDefaultSetting {
            get {
                return ResourceManager.GetString("ResetToDefaultSetting", resourceCulture);
            }
        }
        

        public static string RetryTotalPercentage {
            get {
                return ResourceManager.GetString("RetryTotalPercentage", resourceCulture);
            }
        }
        

        public static string Role {
            get {
                return ResourceManager.GetString("Role", resourceCulture);
            }
        }
        

        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        

        public static string SaveConfig {
            get {
                return ResourceManager.GetString("SaveConfig", resourceCulture);
            }
        }
        

        public static string SaveConnectionFile {
            get {
                return ResourceManager.GetString("SaveConnectionFile", resourceCulture);
            }
        }
        

        public static string Saved {
            get {
                return ResourceManager.GetString("Saved", resourceCulture);
            }
        }
        

        public static string SaveExtenderBindings {
            get {
                return ResourceManager.GetString("SaveExtenderBindings", resourceCulture);
            }
        }
        

        public static string SaveExtenderFavorites {
            get {
                return ResourceManager.GetString("SaveExtenderFavorites", resourceCulture);
            }
        }
        

        public static string SaveExtenderGroup {
            get {
                return ResourceManager.GetString("SaveExtenderGroup", resourceCulture);
            }
        }
        

        public static string SaveGeneralSettings {
            get {
                return ResourceManager.GetString("SaveGeneralSettings", resourceCulture);
            }
        }
        

        public static string SaveMHGroup {
            get {
                return ResourceManager.GetString("SaveMHGroup", resourceCulture);
            }
        }
        

        public static string SaveNetworkSettings {
            get {
                return ResourceManager.GetString("SaveNetworkSettings", resourceCulture);
            }
        }
        

        public static string SaveSettings {
            get {
                return ResourceManager.GetString("SaveSettings", resourceCulture);
            }
        }
        

        public static string SaveUserGroup {
            get {
                return ResourceManager.GetString("SaveUserGroup", resourceCulture);
            }
        }
        

        public static string SaveUserRole {
            get {
                return ResourceManager.GetString("SaveUserRole", resourceCulture);
            }
        }
        

        public static string Scenario1 {
            get {
                return ResourceManager.GetString("Scenario1", resourceCulture);
            }
        }
        

        public static string Scenario2 {
            get {
                return ResourceManager.GetString("Scenario2", resourceCulture);
            }
        }
        

        public static string Scenario3 {
            get {
                return ResourceManager.GetString("Scenario3", resourceCulture);
            }
        }
        

        public static string Scenario4 {
            get {
                return ResourceManager.GetString("Scenario4", resourceCulture);
            }
        }
        

        public static string Scenario5 {
            get {
                return ResourceManager.GetString("Scenario5", resourceCulture);
            }
        }
        

        public static string ScenarioCreateErrorText {
            get {
                return ResourceManager.GetString("ScenarioCreateErrorText", resourceCulture);
            }
        }
        

        public static string ScenarioCreateErrorTitle {
            get {
                return ResourceManager.GetString("ScenarioCreateErrorTitle", resourceCulture);
            }
        }
        

        public static string ScenarioEditErrorText {
            get {
                return ResourceManager.GetString("ScenarioEditErrorText", resourceCulture);
            }
        }
        

        public static string ScenarioEditErrorTitle {
            get {
                return ResourceManager.GetString("ScenarioEditErrorTitle", resourceCulture);
            }
        }
        

        public static string ScenarioSwitch {
            get {
                return ResourceManager.GetString("ScenarioSwitch", resourceCulture);
            }
        }
        

        public static string SearchForMXDevices {
            get {
                return ResourceManager.GetString("SearchForMXDevices", resourceCulture);
            }
        }
        

        public static string SearchForNewExtenders {
            get {
                return ResourceManager.GetString("SearchForNewExtenders", resourceCulture);
            }
        }
        

        public static string SearchForUVXDevices {
            get {
                return ResourceManager.GetString("SearchForUVXDevices", resourceCulture);
            }
        }
        

        public static string SecurityLevel {
            get {
                return ResourceManager.GetString("SecurityLevel", resourceCulture);
            }
        }
        

        public static string SecurityLevelDescription {
            get {
                return ResourceManager.GetString("SecurityLevelDescription", resourceCulture);
            }
        }
        

        public static string Select {
            get {
                return ResourceManager.GetString("Select", resourceCulture);
            }
        }
        

        public static string SelectStaticPartner {
            get {
                return ResourceManager.GetString("SelectStaticPartner", resourceCulture);
            }
        }
        

        public static string SelectStaticPartnerWindowDescriptionText {
            get {
                return ResourceManager.GetString("SelectStaticPartnerWindowDescriptionText", resourceCulture);
            }
        }
        

        public static string SelectUpdateImageFolder {
            get {
                return ResourceManager.GetString("SelectUpdateImageFolder", resourceCulture);
            }
        }
        

        public static string SendAndUpdateFW {
            get {
                return ResourceManager.GetString("SendAndUpdateFW", resourceCulture);
            }
        }
        

        public static string SendEdid {
            get {
                return ResourceManager.GetString("SendEdid", resourceCulture);
            }
        }
        

        public static string SendFW {
            get {
                return ResourceManager.GetString("SendFW", resourceCulture);
            }
        }
        

        public static string Session {
            get {
                return ResourceManager.GetString("Session", resourceCulture);
            }
        }
        

        public static string SessionClosed {
            get {
                return ResourceManager.GetString("SessionClosed", resourceCulture);
            }
        }
        

        public static string SessionCurrentConnected {
            get {
                return ResourceManager.GetString("SessionCurrentConnected", resourceCulture);
            }
        }
        

        public static string SessionExtender {
            get {
                return ResourceManager.GetString("SessionExtender", resourceCulture);
            }
        }
        

        public static string SessionOpen {
            get {
                return ResourceManager.GetString("SessionOpen", resourceCulture);
            }
        }
        

        public static string SessionReason {
            get {
                return ResourceManager.GetString("SessionReason", resourceCulture);
            }
        }
        

        public static string SessionRemExt {
            get {
                return ResourceManager.GetString("SessionRemExt", resourceCulture);
            }
        }
        

        public static string SessionTimeStamp {
            get {
                return ResourceManager.GetString("SessionTimeStamp", resourceCulture);
            }
        }
        

        public static string SessionUser {
            get {
                return ResourceManager.GetString("SessionUser", resourceCulture);
            }
        }
        

        public static string SesssionTyp {
            get {
                return ResourceManager.GetString("SesssionTyp", resourceCulture);
            }
        }
        

        public static string SetFilePath {
            get {
                return ResourceManager.GetString("SetFilePath", resourceCulture);
            }
        }
        

        public static string SetMouseSpeed {
            get {
                return ResourceManager.GetString("SetMouseSpeed", resourceCulture);
            }
        }
        

        public static string SettingLegacyUpdate {
            get {
                return ResourceManager.GetString("SettingLegacyUpdate", resourceCulture);
            }
        }
        

        public static string SettingsDefaultLanguage {
            get {
                return ResourceManager.GetString("SettingsDefaultLanguage", resourceCulture);
            }
        }
        

        public static string SettingsDefaultLayout {
            get {
                return ResourceManager.GetString("SettingsDefaultLayout", resourceCulture);
            }
        }
        

        public static string SettingsEnableExtender {
            get {
                return ResourceManager.GetString("SettingsEnableExtender", resourceCulture);
            }
        }
        

        public static string SettingsEnableExtenderTooltip {
            get {
                return ResourceManager.GetString("SettingsEnableExtenderTooltip", resourceCulture);
            }
        }
        

        public static string SettingsEnableUserSystem {
            get {
                return ResourceManager.GetString("SettingsEnableUserSystem", resourceCulture);
            }
        }
        

        public static string SettingsExtenderToManager {
            get {
                return ResourceManager.GetString("SettingsExtenderToManager", resourceCulture);
            }
        }
        

        public static string SettingsExtenderTTL {
            get {
                return ResourceManager.GetString("SettingsExtenderTTL", resourceCulture);
            }
        }
        

        public static string SettingsExtTTLInterval {
            get {
                return ResourceManager.GetString("SettingsExtTTLInterval", resourceCulture);
            }
        }
        

        public static string SettingsHideInactiv {
            get {
                return ResourceManager.GetString("SettingsHideInactiv", resourceCulture);
            }
        }
        

        public static string SettingsRestoreLastConnection {
            get {
                return ResourceManager.GetString("SettingsRestoreLastConnection", resourceCulture);
            }
        }
        

        public static string SettingsSelectNetwork {
            get {
                return ResourceManager.GetString("SettingsSelectNetwork", resourceCulture);
            }
        }
        

        public static string SettingsTheme {
            get {
                return ResourceManager.GetString("SettingsTheme", resourceCulture);
            }
        }
        

        public static string SettingsTTLText {
            get {
                return ResourceManager.GetString("SettingsTTLText", resourceCulture);
            }
        }
        

        public static string Share {
            get {
                return ResourceManager.GetString("Share", resourceCulture);
            }
        }
        

        public static string Sharing {
            get {
                return ResourceManager.GetString("Sharing", resourceCulture);
            }
        }
        

        public static string ShowLastImage {
            get {
                return ResourceManager.GetString("ShowLastImage", resourceCulture);
            }
        }
        

        public static string Sidebar4kMultiviewCommander {
            get {
                return ResourceManager.GetString("Sidebar4kMultiviewCommander", resourceCulture);
            }
        }
        

        public static string SidebarEndpoints {
            get {
                return ResourceManager.GetString("SidebarEndpoints", resourceCulture);
            }
        }
        

        public static string SidebarExtenderGroups {
            get {
                return ResourceManager.GetString("SidebarExtenderGroups", resourceCulture);
            }
        }
        

        public static string SidebarExtenderSettings {
            get {
                return ResourceManager.GetString("SidebarExtenderSettings", resourceCulture);
            }
        }
        

        public static string SidebarFeatures {
            get {
                return ResourceManager.GetString("SidebarFeatures", resourceCulture);
            }
        }
        

        public static string SidebarGeneralSettings {
            get {
                return ResourceManager.GetString("SidebarGeneralSettings", resourceCulture);
            }
        }
        

        public static string SidebarGrid {
            get {
                return ResourceManager.GetString("SidebarGrid", resourceCulture);
            }
        }
        

        public static string SidebarLayout {
            get {
                return ResourceManager.GetString("SidebarLayout", resourceCulture);
            }
        }
        

        public static string SidebarLayoutList {
            get {
                return ResourceManager.GetString("SidebarLayoutList", resourceCulture);
            }
        }
        

        public static string SidebarList {
            get {
                return ResourceManager.GetString("SidebarList", resourceCulture);
            }
        }
        

        public static string SidebarLoadSaveGeneralSettings {
            get {
                return ResourceManager.GetString("SidebarLoadSaveGeneralSettings", resourceCulture);
            }
        }
        

        public static string SidebarMouseglideSwitch {
            get {
                return ResourceManager.GetString("SidebarMouseglideSwitch", resourceCulture);
            }
        }
        

        public static string SidebarMultiheadGroups {
            get {
                return ResourceManager.GetString("SidebarMultiheadGroups", resourceCulture);
            }
        }
        

        public static string SidebarScenarios {
            get {
                return ResourceManager.GetString("SidebarScenarios", resourceCulture);
            }
        }
        

        public static string SidebarSessionProtocol {
            get {
                return ResourceManager.GetString("SidebarSessionProtocol", resourceCulture);
            }
        }
        

        public static string SidebarSystem {
            get {
                return ResourceManager.GetString("SidebarSystem", resourceCulture);
            }
        }
        

        public static string SidebarTreeview {
            get {
                return ResourceManager.GetString("SidebarTreeview", resourceCulture);
            }
        }
        

        public static string SidebarUpdateManagment {
            get {
                return ResourceManager.GetString("SidebarUpdateManagment", resourceCulture);
            }
        }
        

        public static string SidebarUserExtenderBinding {
            get {
                return ResourceManager.GetString("SidebarUserExtenderBinding", resourceCulture);
            }
        }
        

        public static string SidebarUserGroups {
            get {
                return ResourceManager.GetString("SidebarUserGroups", resourceCulture);
            }
        }
        

        public static string SidebarUserRoles {
            get {
                return ResourceManager.GetString("SidebarUserRoles", resourceCulture);
            }
        }
        

        public static string SidebarUsers {
            get {
                return ResourceManager.GetString("SidebarUsers", resourceCulture);
            }
        }
        

        public static string SidebarUserSettings {
            get {
                return ResourceManager.GetString("SidebarUserSettings", resourceCulture);
            }
        }
        

        public static string StaticPartner {
            get {
                return ResourceManager.GetString("StaticPartner", resourceCulture);
            }
        }
        

        public static string StaticPartnerConnection {
            get {
                return ResourceManager.GetString("StaticPartnerConnection", resourceCulture);
            }
        }
        

        public static string ToggleBlinking {
            get {
                return ResourceManager.GetString("ToggleBlinking", resourceCulture);
            }
        }
        

        public static string Tools {
            get {
                return ResourceManager.GetString("Tools", resourceCulture);
            }
        }
        

        public static string TotalPacketCount {
            get {
                return ResourceManager.GetString("TotalPacketCount", resourceCulture);
            }
        }
        

        public static string TotalPacketFail {
            get {
                return ResourceManager.GetString("TotalPacketFail", resourceCulture);
            }
        }
        

        public static string TotalPacketLoss {
            get {
                return ResourceManager.GetString("TotalPacketLoss", resourceCulture);
            }
        }
        

        public static string TreeAddExtender {
            get {
                return ResourceManager.GetString("TreeAddExtender", resourceCulture);
            }
        }
        

        public static string TreeAddExtenderGroup {
            get {
                return ResourceManager.GetString("TreeAddExtenderGroup", resourceCulture);
            }
        }
        

        public static string TreeConnectTo {
            get {
                return ResourceManager.GetString("TreeConnectTo", resourceCulture);
            }
        }
        

        public static string TreeCraeteNewExtenderGroup {
            get {
                return ResourceManager.GetString("TreeCraeteNewExtenderGroup", resourceCulture);
            }
        }
        

        public static string TreeDeleteExtenderGroup {
            get {
                return ResourceManager.GetString("TreeDeleteExtenderGroup", resourceCulture);
            }
        }
        

        public static string TreeDisconnect {
            get {
                return ResourceManager.GetString("TreeDisconnect", resourceCulture);
            }
        }
        

        public static string TreeRemoveExtenderFromGroup {
            get {
                return ResourceManager.GetString("TreeRemoveExtenderFromGroup", resourceCulture);
            }
        }
        

        public static string TreeRemoveExtenderGroup {
            get {
                return ResourceManager.GetString("TreeRemoveExtenderGroup", resourceCulture);
            }
        }
        

        public static string TreeShareWith {
            get {
                return ResourceManager.GetString("TreeShareWith", resourceCulture);
            }
        }
        

        public static string Type {
            get {
                return ResourceManager.GetString("Type", resourceCulture);
            }
        }
        

        public static string Untitled {
            get {
                return ResourceManager.GetString("Untitled", resourceCulture);
            }
        }
        

        public static string UpdateCancelledMessage {
            get {
                return ResourceManager.GetString("UpdateCancelledMessage", resourceCulture);
            }
        }
        

        public static string UpdatedUserRoleMessage {
            get {
                return ResourceManager.GetString("UpdatedUserRoleMessage", resourceCulture);
            }
        }
        

        public static string UpdateErrorMessage {
            get {
                return ResourceManager.GetString("UpdateErrorMessage", resourceCulture);
            }
        }
        

        public static string UpdateFlexFW {
            get {
                return ResourceManager.GetString("UpdateFlexFW", resourceCulture);
            }
        }
        

        public static string UpdateFW {
            get {
                return ResourceManager.GetString("UpdateFW", resourceCulture);
            }
        }
        

        public static string UpdateFWFolder {
            get {
                return ResourceManager.GetString("UpdateFWFolder", resourceCulture);
            }
        }
        

        public static string UpdateManagement {
            get {
                return ResourceManager.GetString("UpdateManagement", resourceCulture);
            }
        }
        

        public static string UpdateMarkAll {
            get {
                return ResourceManager.GetString("UpdateMarkAll", resourceCulture);
            }
        }
        

        public static string UpdateMCFW {
            get {
                return ResourceManager.GetString("UpdateMCFW", resourceCulture);
            }
        }
        

        public static string UpdateMXFW {
            get {
                return ResourceManager.GetString("UpdateMXFW", resourceCulture);
            }
        }
        

        public static string UpdateStartMessage {
            get {
                return ResourceManager.GetString("UpdateStartMessage", resourceCulture);
            }
        }
        

        public static string UpdateSuccessMessage {
            get {
                return ResourceManager.GetString("UpdateSuccessMessage", resourceCulture);
            }
        }
        

        public static string UpdateUVXFW {
            get {
                return ResourceManager.GetString("UpdateUVXFW", resourceCulture);
            }
        }
        

        public static string USB {
            get {
                return ResourceManager.GetString("USB", resourceCulture);
            }
        }
        

        public static string UsbActiveToPC {
            get {
                return ResourceManager.GetString("UsbActiveToPC", resourceCulture);
            }
        }
        

        public static string UsbEmulationActive {
            get {
                return ResourceManager.GetString("UsbEmulationActive", resourceCulture);
            }
        }
        

        public static string UsbHighSpeedMode {
            get {
                return ResourceManager.GetString("UsbHighSpeedMode", resourceCulture);
            }
        }
        

        public static string UsbKeyboardDetected {
            get {
                return ResourceManager.GetString("UsbKeyboardDetected", resourceCulture);
            }
        }
        

        public static string USBLowSpeed {
            get {
                return ResourceManager.GetString("USBLowSpeed", resourceCulture);
            }
        }
        

        public static string UsbLowSpeedMode {
            get {
                return ResourceManager.GetString("UsbLowSpeedMode", resourceCulture);
            }
        }
        

        public static string UsbNoUsbFromPc {
            get {
                return ResourceManager.GetString("UsbNoUsbFromPc", resourceCulture);
            }
        }
        

        public static string User {
            get {
                return ResourceManager.GetString("User", resourceCulture);
            }
        }
        

        public static string UserChangePW {
            get {
                return ResourceManager.GetString("UserChangePW", resourceCulture);
            }
        }
        

        public static string UserExtBindExt {
            get {
                return ResourceManager.GetString("UserExtBindExt", resourceCulture);
            }
        }
        

        public static string UserExtBindExtGroup {
            get {
                return ResourceManager.GetString("UserExtBindExtGroup", resourceCulture);
            }
        }
        

        public static string UserExtBindingAdd {
            get {
                return ResourceManager.GetString("UserExtBindingAdd", resourceCulture);
            }
        }
        

        public static string UserExtBindingAddToUser {
            get {
                return ResourceManager.GetString("UserExtBindingAddToUser", resourceCulture);
            }
        }
        

        public static string UserExtBindingAEDevice {
            get {
                return ResourceManager.GetString("UserExtBindingAEDevice", resourceCulture);
            }
        }
        

        public static string UserExtBindingAEID {
            get {
                return ResourceManager.GetString("UserExtBindingAEID", resourceCulture);
            }
        }
        

        public static string UserExtBindingAEName {
            get {
                return ResourceManager.GetString("UserExtBindingAEName", resourceCulture);
            }
        }
        

        public static string UserExtBindingAEProduct {
            get {
                return ResourceManager.GetString("UserExtBindingAEProduct", resourceCulture);
            }
        }
        

        public static string UserExtBindingAEStatus {
            get {
                return ResourceManager.GetString("UserExtBindingAEStatus", resourceCulture);
            }
        }
        

        public static string UserExtBindingAEType {
            get {
                return ResourceManager.GetString("UserExtBindingAEType", resourceCulture);
            }
        }
        

        public static string UserExtBindingAssociatedExtenderGroups {
            get {
                return ResourceManager.GetString("UserExtBindingAssociatedExtenderGroups", resourceCulture);
            }
        }
        

        public static string UserExtBindingAssociatedExtenders {
            get {
                return ResourceManager.GetString("UserExtBindingAssociatedExtenders", resourceCulture);
            }
        }
        

        public static string UserExtBindingAvailableExtender {
            get {
                return ResourceManager.GetString("UserExtBindingAvailableExtender", resourceCulture);
            }
        }
        

        public static string UserExtBindingAvailableExtenderGroups {
            get {
                return ResourceManager.GetString("UserExtBindingAvailableExtenderGroups", resourceCulture);
            }
        }
        

        public static string UserExtBindingExtCount {
            get {
                return ResourceManager.GetString("UserExtBindingExtCount", resourceCulture);
            }
        }
        

        public static string UserExtBindingExtGroupCount {
            get {
                return ResourceManager.GetString("UserExtBindingExtGroupCount", resourceCulture);
            }
        }
        

        public static string UserExtBindingName {
            get {
                return ResourceManager.GetString("UserExtBindingName", resourceCulture);
            }
        }
        

        public static string UserExtBindingRemove {
            get {
                return ResourceManager.GetString("UserExtBindingRemove", resourceCulture);
            }
        }
        

        public static string UserExtBindingRemoveFromUser {
            get {
                return ResourceManager.GetString("UserExtBindingRemoveFromUser", resourceCulture);
            }
        }
        

        public static string UserExtenderBinding {
            get {
                return ResourceManager.GetString("UserExtenderBinding", resourceCulture);
            }
        }
        

        public static string UserExtFavorites {
            get {
                return ResourceManager.GetString("UserExtFavorites", resourceCulture);
            }
        }
        

        public static string UserFavsAddExt {
            get {
                return ResourceManager.GetString("UserFavsAddExt", resourceCulture);
            }
        }
        

        public static string UserFavsRemoveExt {
            get {
                return ResourceManager.GetString("UserFavsRemoveExt", resourceCulture);
            }
        }
        

        public static string UserGroupAddToGroup {
            get {
                return ResourceManager.GetString("UserGroupAddToGroup", resourceCulture);
            }
        }
        

        public static string UserGroupAvaliableUser {
            get {
                return ResourceManager.GetString("UserGroupAvaliableUser", resourceCulture);
            }
        }
        

        public static string UserGroupCreateNewGroup {
            get {
                return ResourceManager.GetString("UserGroupCreateNewGroup", resourceCulture);
            }
        }
        

        public static string UserGroupDeleteConfirmationMessage {
            get {
                return ResourceManager.GetString("UserGroupDeleteConfirmationMessage", resourceCulture);
            }
        }
        

        public static string UserGroupEdit {
            get {
                return ResourceManager.GetString("UserGroupEdit", resourceCulture);
            }
        }
        

        public static string UserGroupMemberOfGroup {
            get {
                return ResourceManager.GetString("UserGroupMemberOfGroup", resourceCulture);
            }
        }
        

        public static string UserGroupName {
            get {
                return ResourceManager.GetString("UserGroupName", resourceCulture);
            }
        }
        

        public static string UserGroupRemoveFromGroup {
            get {
                return ResourceManager.GetString("UserGroupRemoveFromGroup", resourceCulture);
            }
        }
        

        public static string UserGroups {
            get {
                return ResourceManager.GetString("UserGroups", resourceCulture);
            }
        }
        

        public static string UserID {
            get {
                return ResourceManager.GetString("UserID", resourceCulture);
            }
        }
        

        public static string UserIsAdmin {
            get {
                return ResourceManager.GetString("UserIsAdmin", resourceCulture);
            }
        }
        

        public static string UserName {
            get {
                return ResourceManager.GetString("UserName", resourceCulture);
            }
        }
        

        public static string UserRole {
            get {
                return ResourceManager.GetString("UserRole", resourceCulture);
            }
        }
        

        public static string UserRoles {
            get {
                return ResourceManager.GetString("UserRoles", resourceCulture);
            }
        }
        

        public static string UserSettingPwdDontMatch {
            get {
                return ResourceManager.GetString("UserSettingPwdDontMatch", resourceCulture);
            }
        }
        

        public static string UserSettings {
            get {
                return ResourceManager.GetString("UserSettings", resourceCulture);
            }
        }
        

        public static string UserSettingsEditUser {
            get {
                return ResourceManager.GetString("UserSettingsEditUser", resourceCulture);
            }
        }
        

        public static string UserSettingsSaveUser {
            get {
                return ResourceManager.GetString("UserSettingsSaveUser", resourceCulture);
            }
        }
        

        public static string UVX {
            get {
                return ResourceManager.GetString("UVX", resourceCulture);
            }
        }
        

        public static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
        

        public static string Video {
            get {
                return ResourceManager.GetString("Video", resourceCulture);
            }
        }
        

        public static string VideoNoVideoFromPc {
            get {
                return ResourceManager.GetString("VideoNoVideoFromPc", resourceCulture);
            }
        }
        

        public static string VideoPreview {
            get {
                return ResourceManager.GetString("VideoPreview", resourceCulture);
            }
        }
        

        public static string Width {
            get {
                return ResourceManager.GetString("Width", resourceCulture);
            }
        }
        

        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
    }
}
