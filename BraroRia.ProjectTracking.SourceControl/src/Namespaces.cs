// Namespaces that files of this part import but that hold no type (UI/File/Add.aspx.cs: bu,
// UI/File/CheckInAndDeploy.aspx.cs: Library, UI/File/History.cs: Abstract, UI/FolderTreeState.cs:
// VO and DB). A namespace exists only with a type in it, hence one empty internal type each.
namespace BraroRia.ProjectTracking.SourceControl.bu { internal class Placeholder { } }
namespace BraroRia.ProjectTracking.SourceControl.Library { internal class Placeholder { } }
namespace BraroRia.ProjectTracking.SourceControl.Abstract { internal class Placeholder { } }
namespace BraroRia.ProjectTracking.SourceControl.VO { internal class Placeholder { } }
namespace BraroRia.ProjectTracking.SourceControl.DB { internal class Placeholder { } }
