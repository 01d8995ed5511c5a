using System.Collections.Generic;

namespace Табло
{
	/// <summary>
	/// The calibration table of one sensor address, in the board's order.
	/// </summary>
	class TarTable : List<Tarpoint>
	{
	}
}
