/*
 * Builds the dependency-injection setup for a hosted WebAssembly client in two phases. First, an
 * options provider is filled with default networking, language, CORS, JSON and cookie
 * registrations, then each module supplied by the derived class and an overridable hook adjust it.
 * Next, those options are applied to the service collection, followed by a reflection scan that
 * registers exported types carrying ServicioAttribute under the service type and lifetime the
 * attribute names. ConfigureServices is the single entry point and runs both phases in that order.
 */
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Dalrazo.Blazor.Servicios;
using Dalrazo.Idiomas.Configuraciones;
using Dalrazo.Inyecciones.Atributos;
using Dalrazo.Inyecciones.Configuraciones;
using Dalrazo.Inyecciones.Modelos;
using Dalrazo.Jsons.Conversores;
using Dalrazo.Redes.Configuraciones;
using Dalrazo.Redes.Servicios;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace Dalrazo.Blazor.Aplicacion.WebAssembly
{
	/// <summary>
	/// Representa la base abstracta de la clase de arranque de una aplicación Hosted Dalrazo en WebAssembly.
	/// </summary>
	public abstract class Arranque
	{
		private readonly IConfiguration configuracion;
		private readonly IWebAssemblyHostEnvironment entorno;

		/// <summary>
		/// Obtiene los módulos este arranque de aplicación.
		/// </summary>
		protected abstract IEnumerable<IModulo> Modulos { get; }

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="Arranque"/>.
		/// </summary>
		public Arranque
		(
			IConfiguration p_configuracion,
			IWebAssemblyHostEnvironment p_entorno
		)
		{
			configuracion = p_configuracion;
			entorno = p_entorno;
		}

		/// <summary>
		/// Configura los servicios de inyección esenciales para la aplicación Hosted Dalrazo en WebAssembly.
		/// Este método es invocado por programa anfitrión de la aplicación WebAssembly.
		/// </summary>
		public void ConfigureServices(IServiceCollection p_servicios)
		{
			// Options must be fully built before they are applied. The virtual step lets a derived
			// class replace the whole default set, in which case the modules and the adjustment
			// hook only take part if the override calls the base method.
			ProveedorDeOpcionesDeInyeccion v_opcionesDeInyeccion = DameOpcionesDeInyeccionDeServicios(configuracion, entorno, Modulos);
			ConfiguraServicios(p_servicios, v_opcionesDeInyeccion);
		}

		/// <summary>
		/// Obtiene las opciones de inyección por defecto o aquéllas definidas de forma abstracta por la aplicación.
		/// </summary>
		protected virtual ProveedorDeOpcionesDeInyeccion DameOpcionesDeInyeccionDeServicios
		(
			IConfiguration p_configuracion,
			IWebAssemblyHostEnvironment p_entorno,
			IEnumerable<IModulo> p_modulos
		)
		{
			return DameOpcionesDeInyeccionDeServiciosPorDefecto(p_configuracion, p_entorno, p_modulos);
		}

		/// <summary>
		/// Ajusta las opciones de inyección de servicio por defecto.
		/// </summary>
		protected virtual void AjustarOpcionesDeInyeccionDeServiciosPorDefecto
		(
			ProveedorDeOpcionesDeInyeccion p_opciones,
			IConfiguration p_configuracion,
			IWebAssemblyHostEnvironment p_entorno,
			IEnumerable<IModulo> p_modulos
		)
		{
		}

		private ProveedorDeOpcionesDeInyeccion DameOpcionesDeInyeccionDeServiciosPorDefecto
		(
			IConfiguration p_configuracion,
			IWebAssemblyHostEnvironment p_entorno,
			IEnumerable<IModulo> p_modulos
		)
		{
			ProveedorDeOpcionesDeInyeccion v_resultado = new();

			// The HTTP client is rooted at the host's base address, so API requests go back to the
			// origin that served the app. Both the authorization provider and the client are
			// singletons.
			v_resultado
				.Redes()
				.UsaPeticionesSpyApi<ServicioDePeticionesSpyApi, ServicioDePeticionesWeb>
				(
					opciones => opciones
						.UsaProveedorDeAutorizacion<ProveedorDeAutorizacionSpyApiDeCookie>(ServiceLifetime.Singleton),
					opciones => opciones
						.UsaProveedorDeCliente<ProveedorDeClienteHttp>
						(
							s => new ProveedorDeClienteHttp(new Uri(p_entorno.BaseAddress)),
							ServiceLifetime.Singleton
						)
				);

			v_resultado
				.Idiomas()
				.Usa();

			v_resultado
				.Cors()
				.Usa();

			// Web defaults give camelCase names and case-insensitive property matching, and
			// ConversorDynamic is added to serializations that resolve this shared instance.
			v_resultado
				.Servicios()
				.IncluyeSingleton<JsonSerializerOptions>
				(
					s => new JsonSerializerOptions(JsonSerializerDefaults.Web)
					{
						Converters = { new ConversorDynamic() }
					}
				);

			// The request service is resolved from the container when the route provider is first
			// requested, so its registration from the networking setup above must be in place by
			// then.
			v_resultado
				.Servicios()
				.IncluyeSingleton<IProveedorDeRutaDeApi>
				(
					s => new ProveedorDeRutaDeApiHosted
					(
						s.GetRequiredService<IServicioDePeticionesSpyApi>()
					)
					{
						RutaBase = p_entorno.BaseAddress
					}
				);

			v_resultado
				.Servicios()
				.IncluyeSingleton<IServicioDeCookies, ServicioDeCookies>();

			// Modules run after the defaults, so they can add to or build on them. The enumeration
			// order of Modulos decides which module acts first.
			foreach (IModulo v_modulo in p_modulos)
				v_modulo.ConfiguraServicios(v_resultado, p_configuracion, p_entorno.Environment);

			// The hook runs last and sees both the defaults and every module's changes, which
			// makes it the place for final adjustments.
			AjustarOpcionesDeInyeccionDeServiciosPorDefecto(v_resultado, p_configuracion, p_entorno, p_modulos);

			return v_resultado;
		}

		private void ConfiguraServicios
		(
			IServiceCollection p_servicios,
			ProveedorDeOpcionesDeInyeccion p_opciones
		)
		{
			p_servicios.ConfiguraOpciones(p_opciones, configuracion);
			p_servicios.ConfiguraRedes(p_opciones);
			p_servicios.ConfiguraServicios(p_opciones);
			p_servicios.ConfiguraCors(p_opciones);
			p_servicios.ConfiguraIdiomas(p_opciones);
			p_servicios.ConfiguraInyecciones(p_opciones);

			// Assemblies are filtered first, so types are only listed again from assemblies that
			// hold at least one decorated type.
			Assembly[] v_ensamblados = BuscaEnsambladosConTiposDecoradosCon<ServicioAttribute>().ToArray();

			IEnumerable<(Type? tipo, ServicioAttribute? atributo)> v_servicios
				= v_ensamblados.SelectMany
				(
					p_ensamblado =>
					{
						try
						{
							return p_ensamblado.GetExportedTypes();
						}
						catch (ReflectionTypeLoadException ex)
						{
							// When some types fail to load, the exception still carries the
							// loadable ones, with null entries for the failures; the
							// null-conditional below turns those into a null attribute so the
							// filter drops them.
							return ex.Types;
						}
					}
				)
					.Select
					(
						p_tipo => (tipo: p_tipo, atributo: p_tipo?.GetCustomAttribute<ServicioAttribute>())
					)
					.Where(p => p.atributo != null);

			foreach ((Type? tipo, ServicioAttribute? atributo) in v_servicios)
			{
				// A non-null attribute implies a non-null type, since null types yield a null
				// attribute and were filtered out.
				Type v_implementadoPor = tipo!;

				// A lifetime outside these three cases registers nothing. Several types naming the
				// same Para are all added, and by the container's usual rule the last one added
				// wins when a single instance is resolved.
				switch (atributo!.Ambito)
				{
					case ServiceLifetime.Transient:
						p_servicios.AddTransient(atributo.Para, v_implementadoPor);
						break;
					case ServiceLifetime.Scoped:
						p_servicios.AddScoped(atributo.Para, v_implementadoPor);
						break;
					case ServiceLifetime.Singleton:
						p_servicios.AddSingleton(atributo.Para, v_implementadoPor);
						break;
				}
			}
		}

		private static IEnumerable<Assembly> BuscaEnsambladosConTiposDecoradosCon<T>()
			where T : Attribute
		{
			Assembly[] v_ensamblados = AppDomain.CurrentDomain.GetAssemblies();

			foreach (Assembly v_ensamblado in v_ensamblados)
			{
				// Dynamic assemblies are skipped because GetExportedTypes is not supported on them
				// and would throw.
				if (v_ensamblado.IsDynamic) continue;

				Type?[]? v_tiposExportados;
				try
				{
					v_tiposExportados = v_ensamblado.GetExportedTypes();
				}
				catch (ReflectionTypeLoadException ex)
				{
					v_tiposExportados = ex.Types;
				}
				if (v_tiposExportados != null)
				{
					// Any stops at the first decorated type, so an assembly is yielded as soon as
					// one match is found.
					bool v_decoradoConT = v_tiposExportados.Any(p_tipo => p_tipo?.GetCustomAttribute<T>() != null);
					if (v_decoradoConT) yield return v_ensamblado;
				}
			}
		}
	}

	/// <summary>
	/// Extensiones para configurar el arranque de la aplicación.
	/// </summary>
	public static class ArranqueExtensiones
	{
		/// <summary>
		/// Invoca al método <see cref="Arranque.ConfigureServices(IServiceCollection)"/> para inyectar
		/// los servicios que requiere el tipo <typeparamref name="TArranque"/> de aplicación.
		/// </summary>
		public static void ConfigurarArranque<TArranque>(this IServiceCollection services, TArranque p_arranque)
			where TArranque : Arranque
				=> p_arranque.ConfigureServices(services);
	}
}
