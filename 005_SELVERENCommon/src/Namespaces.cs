/*
 * Namespaces that using directives in this library name but take nothing from.
 */
namespace SELVEREN.Common.Events { }
namespace SELVEREN.Common.Collections { }
namespace SELVEREN.Common.Mobile { }
namespace SELVEREN.Common.Interfaces { }
