/*
 * Entry point: awaits the chassis ServiceProgram.Main and passes it the shared DependencyFactory
 * instance.
 */
using System;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;

namespace Braroro.Elvovia.TC.Omnia.DalneRa
{
	public static class Program
	{
		public static async Task Main ()
		{
			await
				ServiceProgram.Main (DependencyFactory.Instance);
		}
	}
}
