// Namespaces that IxvaLia's files name in `using` lines and that hold no types.
namespace IxvaLia.Models { }
namespace IxvaLia.Identity { }
namespace IxvaLia.Providers { }
namespace IxvaLia.Results { }
namespace ObbenixDataTypes { }
namespace TZSapiClient { }
