// Stand-in for the Utage namespace: three files import it and use nothing from it.
namespace Utage { }
