// Namespaces that files of src/ import and from which they use no type. They are declared here so
// that those using directives resolve.

namespace MelbeMex.Sys.Chassis { }
namespace MelbeMex.Sys.Collections { }
namespace MelbeMex.Sys.IO.File { }
namespace MelbeMex.Sys.Location { }
namespace MelbeMex.Sys.ServiceInterface { }
namespace MelbeMex.Transport.Application { }
namespace MelbeMex.Transport.CE.Emulation { }
namespace MelbeMex.Transport.CE.API.Protocol.Base { }
namespace MelbeMex.Transport.CE.API.Protocol.Commands { }
namespace MelbeMex.Transport.CE.API.Routes { }
namespace MelbeMex.Transport.CE.Core.UI { }
namespace MelbeMex.Transport.GenericProtocol.Commands { }
