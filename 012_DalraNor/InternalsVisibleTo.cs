// The tests reach the main window's internal view model.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DalraNor.Tests")]
