/*
 * Adds ASP.NET Core localization to the container only when the idioms options were switched on
 * through Usa; otherwise nothing is registered.
 */
using Dalrazo.Inyecciones.Configuraciones;
using Microsoft.Extensions.DependencyInjection;

namespace Dalrazo.Idiomas.Configuraciones
{
	internal static class IdiomasExtensiones
	{
		public static void ConfiguraIdiomas(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
		{
			if (p_opciones.Idiomas().Usadas) p_servicios.AddLocalization();
		}
	}
}
