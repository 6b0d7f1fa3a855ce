// Namespaces of the shared framework that files name in their using lines but take no type from.
namespace Obvovio.Core.Worlds { }
namespace Obvovio.Core.Sections { }
namespace Obvovio.Core.Models { }
namespace Obvovio.Core.Topology { }
namespace Obvovio.Core.Persistence { }
