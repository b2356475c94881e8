// The tests reach the manager's internal view models and project file methods.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("MelneTec.Tests")]
