// A namespace the first-commit files import that holds nothing they call.
namespace CommonLibrary.Runtime { }
