using Dalrazo.Inyecciones.Configuraciones;
using Dalrazo.Redes.Servicios;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System;

namespace Dalrazo.Redes.Configuraciones
{
	/// <summary>
	/// Representa las opciones de red.
	/// </summary>
	public class OpcionesDeRedes : ServiceCollection
	{
		/// <summary>
		/// Usa las peticiones Spy API y web, y aplica sus acciones.
		/// </summary>
		public void UsaPeticionesSpyApi<TSpyApi, TWeb>(Action<OpcionesDeRedes> p_opcionesSpyApi, Action<OpcionesDeRedes> p_opcionesWeb)
			where TSpyApi : class, IServicioDePeticionesSpyApi
			where TWeb : class
		{
			this.AddSingleton<IServicioDePeticionesSpyApi, TSpyApi>();
			this.AddSingleton<TWeb>();
			p_opcionesSpyApi(this);
			p_opcionesWeb(this);
		}

		/// <summary>
		/// Usa el proveedor de autorización.
		/// </summary>
		public void UsaProveedorDeAutorizacion<T>(ServiceLifetime p_ambito)
			=> this.Add(new ServiceDescriptor(typeof(T), typeof(T), p_ambito));

		/// <summary>
		/// Usa el proveedor de cliente que crea la fábrica.
		/// </summary>
		public void UsaProveedorDeCliente<T>(Func<IServiceProvider, T> p_fabrica, ServiceLifetime p_ambito)
			where T : class
				=> this.Add(new ServiceDescriptor(typeof(T), p_fabrica, p_ambito));
	}

	internal static class RedesExtensiones
	{
		public static void ConfiguraRedes(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
			=> p_servicios.Add(p_opciones.Redes());

		public static void ConfiguraCors(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
		{
			if (p_opciones.Cors().Usadas) p_servicios.AddCors();
		}
	}
}

namespace Dalrazo.Redes.Servicios
{
	/// <summary>
	/// Representa el servicio de peticiones Spy API.
	/// </summary>
	public interface IServicioDePeticionesSpyApi
	{
	}

	/// <summary>
	/// Servicio de peticiones Spy API.
	/// </summary>
	public class ServicioDePeticionesSpyApi : IServicioDePeticionesSpyApi
	{
	}

	/// <summary>
	/// Servicio de peticiones web.
	/// </summary>
	public class ServicioDePeticionesWeb
	{
	}

	/// <summary>
	/// Proveedor de autorización Spy API por cookie.
	/// </summary>
	public class ProveedorDeAutorizacionSpyApiDeCookie
	{
	}

	/// <summary>
	/// Proveedor del cliente HTTP de una dirección.
	/// </summary>
	public class ProveedorDeClienteHttp
	{
		private readonly Uri direccion;

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="ProveedorDeClienteHttp"/>.
		/// </summary>
		public ProveedorDeClienteHttp(Uri p_direccion)
		{
			direccion = p_direccion;
		}
	}

	/// <summary>
	/// Representa el proveedor de la ruta de la API.
	/// </summary>
	public interface IProveedorDeRutaDeApi
	{
	}
}
