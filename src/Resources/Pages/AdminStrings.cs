/*
 * Holds identifier-style string constants used as text keys by the administration pages: labels,
 * section titles, weekday names, button captions, error, confirmation and outcome messages,
 * spinner texts, select placeholders and import actions. Because they are const, each value is
 * copied into referencing code at compile time. Changing a value therefore takes effect only after
 * callers are rebuilt, while renaming a member breaks them at compile time. Most values repeat the
 * member name, and the value, not the member name, is what any lookup receives.
 */
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System.Resources;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Http;

namespace CyteNix.Resources.Pages
{
    public static class AdminStrings
    {
        /// <summary>
        /// Label keys such as UserName, Password, Locked and Path start here. Each constant's value
        /// is the text passed on, so the value must match an entry wherever keys are resolved.
        /// </summary>
        public const string Actions = "Actions";
        public const string UserName = "UserName";
        public const string Password = "Password";
        public const string UserRoles = "UserRoles";
        public const string Locked = "Locked";
        public const string Path = "Path";
        public const string Executing_Services = "Executing_Services";
        public const string Active = "Active";

        /// <summary>
        /// More field label keys. Validation_Actions and Display_Name keep their underscores in
        /// both name and value, so their entries must be spelled with underscores too.
        /// </summary>
        public const string Workflows = "Workflows";
        public const string Profiles = "Profiles";
        public const string Validation_Actions = "Validation_Actions";
        public const string Display_Name = "Display_Name";
        public const string Email = "Email";
        public const string FirstName = "FirstName";
        public const string LastName = "LastName";
        public const string Tenant = "Tenant";
        public const string LoadedState = "LoadedState";

        /// <summary>
        /// Section title keys end in _Title, so a title and its plain counterpart, such as
        /// Users_Title and Users, are distinct keys with separate entries.
        /// </summary>
        public const string Departments_Title = "Departments_Title";
        public const string Groups_Title = "Groups_Title";
        public const string Projects_Title = "Projects_Title";
        public const string Accounts_Title = "Accounts_Title";
        public const string Workflows_Title = "Workflows_Title";
        public const string Users_Title = "Users_Title";
        public const string Services_Title = "Services_Title";
        public const string Roles_Title = "Roles_Title";
        public const string ImportGroups_Title = "ImportGroups_Title";
        public const string ImportUsers_Title = "ImportUsers_Title";
        /// <summary>
        /// Polling_Interval, From and To sit with the titles but are plain label keys. From and To
        /// also exist in ReportingStrings with identical values, and callers tell them apart only
        /// by class name.
        /// </summary>
        public const string Polling_Interval = "Polling_Interval";
        public const string From = "From";
        public const string To = "To";

        /// <summary>
        /// Days heads seven weekday keys, Monday through Sunday, one constant each. Their
        /// declaration order does not affect any value.
        /// </summary>
        public const string Days = "Days";
        public const string Monday = "Monday";
        public const string Tuesday = "Tuesday";
        public const string Wednesday = "Wednesday";
        public const string Thursday = "Thursday";
        public const string Friday = "Friday";
        public const string Saturday = "Saturday";
        public const string Sunday = "Sunday";

        /// <summary>
        /// Button caption keys mostly follow Button_&lt;Subject&gt;_&lt;Action&gt;. Plural subjects
        /// appear in Button_Users_Import, Button_Users_ShowInactive and Button_Projects_Reload, and
        /// Button_Cancel has no subject.
        /// </summary>
        public const string Button_Department_Add = "Button_Department_Add";
        public const string Button_Role_Add = "Button_Role_Add";
        public const string Button_Role_Modify = "Button_Role_Modify";
        public const string Button_Role_Save = "Button_Role_Save";
        public const string Button_Role_Discard = "Button_Role_Discard";
        public const string Button_Role_Delete = "Button_Role_Delete";
        public const string Button_User_Add = "Button_User_Add";
        public const string Button_Users_Import = "Button_Users_Import";
        public const string Button_Users_ShowInactive = "Button_Users_ShowInactive";
        public const string Button_User_Delete = "Button_User_Delete";
        public const string Button_User_Modify = "Button_User_Modify";
        public const string Button_User_Save = "Button_User_Save";
        public const string Button_User_Discard = "Button_User_Discard";
        public const string Button_Department_Modify = "Button_Department_Modify";
        public const string Button_Department_Save = "Button_Department_Save";
        public const string Button_Department_Discard = "Button_Department_Discard";
        public const string Button_Department_Delete = "Button_Department_Delete";
        public const string Button_Project_Modify = "Button_Project_Modify";
        public const string Button_Project_Discard = "Button_Project_Discard";
        public const string Button_Project_Save = "Button_Project_Save";
        public const string Button_Group_Import = "Button_Group_Import";
        public const string Button_Group_Modify = "Button_Group_Modify";
        public const string Button_Group_Discard = "Button_Group_Discard";
        public const string Button_Group_Save = "Button_Group_Save";
        /// <summary>
        /// Service buttons cover modify, save and discard plus Start, Stop, Restart, Abort and Log,
        /// eight keys in all.
        /// </summary>
        public const string Button_Service_Modify = "Button_Service_Modify";
        public const string Button_Service_Save = "Button_Service_Save";
        public const string Button_Service_Discard = "Button_Service_Discard";
        public const string Button_Service_Start = "Button_Service_Start";
        public const string Button_Service_Stop = "Button_Service_Stop";
        public const string Button_Service_Restart = "Button_Service_Restart";
        public const string Button_Service_Abort = "Button_Service_Abort";
        public const string Button_Service_Log = "Button_Service_Log";
        public const string Button_Cancel = "Button_Cancel";
        public const string Button_Projects_Reload = "Button_Projects_Reload";

        /// <summary>
        /// Plain noun keys. Projects and Project are separate entries, and Project also appears in
        /// IndexStrings and ReportingStrings with the same value.
        /// </summary>
        public const string Name = "Name";
        public const string Users = "Users";
        public const string Roles = "Roles";
        public const string Groups = "Groups";
        public const string Projects = "Projects";
        public const string Accounts = "Accounts";
        public const string Departments = "Departments";
        public const string Services = "Services";
        public const string Project = "Project";
        public const string LastModified = "LastModified";


        /// <summary>
        /// Message keys use three prefixes: Message_Error_ for failures, Message_ plus a subject
        /// for outcomes and prompts, and Message_Spinner_ for progress texts.
        /// Message_Error_General_Parameter is an entry separate from Message_Error_General.
        /// </summary>
        public const string Message_Error_General = "Message_Error_General";
        public const string Message_Error_General_Parameter = "Message_Error_General_Parameter";
        public const string Message_Error_RoleInUse = "Message_Error_RoleInUse";
        public const string Message_Error_Role_Create = "Message_Error_Role_Create";
        public const string Message_Error_Role_Initializing = "Message_Error_Role_Initializing";
        public const string Message_Error_UserDelete = "Message_Error_UserDelete";
        public const string Message_Error_UserPasswordUpdate = "Message_Error_UserPasswordUpdate";
        public const string Message_Error_UserCreate = "Message_Error_UserCreate";
        public const string Message_Error_InitializingLocalUsers = "Message_Error_InitializingLocalUsers";
        /// <summary>
        /// Role outcome keys: updated, deleted and added notices, plus a title and confirm pair for
        /// the delete prompt.
        /// </summary>
        public const string Message_Role_Updated = "Message_Role_Updated";
        public const string Message_Role_Deleted = "Message_Role_Deleted";
        public const string Message_Role_Added = "Message_Role_Added";
        public const string Message_Role_Delete_Title = "Message_Role_Delete_Title";
        public const string Message_Role_Delete_Confirm = "Message_Role_Delete_Confirm";
        /// <summary>
        /// Spinner keys pair a subject with a present participle, such as
        /// Message_Spinner_Role_Updating. Collection loads use the plural, as in
        /// Message_Spinner_Roles_Loading.
        /// </summary>
        public const string Message_Spinner_Role_Updating = "Message_Spinner_Role_Updating";
        public const string Message_Spinner_Role_Deleting = "Message_Spinner_Role_Deleting";
        public const string Message_Spinner_Role_Creating = "Message_Spinner_Role_Creating";
        public const string Message_Spinner_Roles_Loading = "Message_Spinner_Roles_Loading";
        public const string Message_Spinner_Department_Updating = "Message_Spinner_Department_Updating";
        public const string Message_Spinner_Department_Deleting = "Message_Spinner_Department_Deleting";
        public const string Message_Spinner_Department_Creating = "Message_Spinner_Department_Creating";
        public const string Message_Spinner_Departments_Loading = "Message_Spinner_Departments_Loading";
        public const string Message_Spinner_Group_Updating = "Message_Spinner_Group_Updating";
        public const string Message_Spinner_Group_Deleting = "Message_Spinner_Group_Deleting";
        public const string Message_Spinner_Groups_Loading = "Message_Spinner_Groups_Loading";
        public const string Message_Spinner_User_Deleting = "Message_Spinner_User_Deleting";
        public const string Message_Spinner_Users_Loading = "Message_Spinner_Users_Loading";
        public const string Message_Spinner_User_Updating = "Message_Spinner_User_Updating";
        public const string Message_User_Updated = "Message_User_Updated";
        /// <summary>
        /// No_Available_ keys name empty-list texts; only departments and projects have one in this
        /// class.
        /// </summary>
        public const string No_Available_Departments = "No_Available_Departments";
        public const string No_Available_Projects = "No_Available_Projects";
        /// <summary>
        /// There are nine PlaceHolder_Select_ keys, covering projects, accounts, modules,
        /// departments, workflows, profiles, actions, a single project and roles.
        /// </summary>
        public const string PlaceHolder_Select_Projects = "PlaceHolder_Select_Projects";
        public const string PlaceHolder_Select_Accounts = "PlaceHolder_Select_Accounts";
        public const string PlaceHolder_Select_Modules = "PlaceHolder_Select_Modules";
        public const string PlaceHolder_Select_Departments = "PlaceHolder_Select_Departments";
        public const string PlaceHolder_Select_Workflows = "PlaceHolder_Select_Workflows";
        public const string PlaceHolder_Select_Profiles = "PlaceHolder_Select_Profiles";
        public const string PlaceHolder_Select_Actions = "PlaceHolder_Select_Actions";
        public const string PlaceHolder_Select_Project = "PlaceHolder_Select_Project";
        public const string PlaceHolder_Select_Roles = "PlaceHolder_Select_Roles";
        /// <summary>
        /// Three Process_ keys: new objects, pending rule matching and pending activities.
        /// </summary>
        public const string Process_New_Objects = "Process_New_Objects";
        public const string Process_Pending_Rule_Matching = "Process_Pending_Rule_Matching";
        public const string Process_Pending_Activities = "Process_Pending_Activities";
        public const string Role_Modules = "Role_Modules";
        public const string Message_Error_Department_Initializing = "Message_Error_Role_Initializing";
        public const string Message_Error_Department_Updating = "Message_Error_Department_Updating";
        /// <summary>
        /// Service keys: loading, updating and action spinners, an updated notice, a title, confirm
        /// and queued trio for service actions, and pending and last-checked labels.
        /// </summary>
        public const string Message_Spinner_Services_Loading = "Message_Spinner_Services_Loading";
        public const string Message_Spinner_Service_Updating = "Message_Spinner_Service_Updating";
        public const string Message_Spinner_Service_Action = "Message_Spinner_Service_Action";
        public const string Message_Service_Updated = "Message_Service_Updated";
        public const string Message_Service_Action_Title = "Message_Service_Action_Title";
        public const string Message_Service_Action_Confirm = "Message_Service_Action_Confirm";
        public const string Message_Service_Action_Queued = "Message_Service_Action_Queued";
        public const string Service_Pending = "Service_Pending";
        public const string Service_Last_Checked = "Service_Last_Checked";
        public const string Message_Error_Department_Create = "Message_Error_Role_Create";
        public const string Message_Spinner_Projects_Loading = "Message_Spinner_Projects_Loading";
        /// <summary>
        /// Department outcome keys mirror the role set: updated, deleted and added notices, plus a
        /// delete title and confirm pair.
        /// </summary>
        public const string Message_Department_Updated = "Message_Department_Updated";
        public const string Message_Department_Deleted = "Message_Department_Deleted";
        public const string Message_Department_Added = "Message_Department_Added";
        public const string Message_Department_Delete_Title = "Message_Department_Delete_Title";
        public const string Message_Department_Delete_Confirm = "Message_Department_Delete_Confirm";
        /// <summary>
        /// Group delete prompt keys. Groups have no added or deleted notices in this class, only
        /// Message_Group_Updated below.
        /// </summary>
        public const string Message_Group_Delete_Title = "Message_Group_Delete_Title";
        public const string Message_Group_Delete_Confirm = "Message_Group_Delete_Confirm";

        public const string Message_Error_InitializingGroups = "Message_Error_InitializingGroups";
        public const string Message_Group_Updated = "Message_Group_Updated";

        /// <summary>
        /// Project and service initialization errors, plus the project update spinner and notice.
        /// </summary>
        public const string Message_Error_InitializingProjects = "Message_Error_InitializingProjects";
        public const string Message_Error_InitializingServices = "Message_Error_InitializingServices";
        public const string Message_Spinner_Project_Updating = "Message_Spinner_Project_Updating";
        public const string Message_Project_Updated = "Message_Project_Updated";

        /// <summary>
        /// LoadGroups, LoadUsers, ImportSelectedGroups and ImportSelectedUsers carry no Message_ or
        /// Button_ prefix, so they form their own key family.
        /// </summary>
        public const string LoadGroups = "LoadGroups";
        public const string LoadUsers = "LoadUsers";
        public const string ImportSelectedGroups = "ImportSelectedGroups";
        public const string ImportSelectedUsers = "ImportSelectedUsers";

    }
}
