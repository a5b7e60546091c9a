using Dalrazo.Inyecciones.Configuraciones;
using Dalrazo.Redes.Configuraciones;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System;

namespace Dalrazo.Inyecciones.Atributos
{
	/// <summary>
	/// Marca una clase que el arranque registra como servicio.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ServicioAttribute : Attribute
	{
		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="ServicioAttribute"/>.
		/// </summary>
		public ServicioAttribute(Type p_para, ServiceLifetime p_ambito)
		{
			Para = p_para;
			Ambito = p_ambito;
		}

		/// <summary>
		/// Obtiene el tipo de servicio que implementa la clase.
		/// </summary>
		public Type Para { get; }

		/// <summary>
		/// Obtiene el ámbito de vida del servicio.
		/// </summary>
		public ServiceLifetime Ambito { get; }
	}
}

namespace Dalrazo.Inyecciones.Modelos
{
	/// <summary>
	/// Representa un módulo de la aplicación.
	/// </summary>
	public interface IModulo
	{
		/// <summary>
		/// Añade los servicios del módulo a las opciones.
		/// </summary>
		void ConfiguraServicios(ProveedorDeOpcionesDeInyeccion p_opciones, IConfiguration p_configuracion, string p_entorno);
	}
}

namespace Dalrazo.Inyecciones.Configuraciones
{
	/// <summary>
	/// Guarda las opciones de inyección, creadas al pedirlas.
	/// </summary>
	public class ProveedorDeOpcionesDeInyeccion
	{
		private OpcionesDeServicios? servicios;
		private OpcionesDeRedes? redes;
		private OpcionesDeUso? cors;
		private OpcionesDeUso? idiomas;

		/// <summary>
		/// Obtiene las opciones de los servicios generales.
		/// </summary>
		public OpcionesDeServicios Servicios() => servicios ??= new();

		/// <summary>
		/// Obtiene las opciones de red.
		/// </summary>
		public OpcionesDeRedes Redes() => redes ??= new();

		/// <summary>
		/// Obtiene las opciones de CORS.
		/// </summary>
		public OpcionesDeUso Cors() => cors ??= new();

		/// <summary>
		/// Obtiene las opciones de idiomas.
		/// </summary>
		public OpcionesDeUso Idiomas() => idiomas ??= new();
	}

	/// <summary>
	/// Representa unas opciones que se usan o no.
	/// </summary>
	public class OpcionesDeUso
	{
		internal bool Usadas { get; private set; }

		/// <summary>
		/// Usa las opciones.
		/// </summary>
		public void Usa() => Usadas = true;
	}

	/// <summary>
	/// Representa las opciones de los servicios generales.
	/// </summary>
	public class OpcionesDeServicios : ServiceCollection
	{
		/// <summary>
		/// Incluye un singleton creado por la fábrica.
		/// </summary>
		public void IncluyeSingleton<TServicio>(Func<IServiceProvider, TServicio> p_fabrica)
			where TServicio : class
				=> this.AddSingleton(p_fabrica);

		/// <summary>
		/// Incluye un singleton implementado por <typeparamref name="TImplementacion"/>.
		/// </summary>
		public void IncluyeSingleton<TServicio, TImplementacion>()
			where TServicio : class
			where TImplementacion : class, TServicio
				=> this.AddSingleton<TServicio, TImplementacion>();
	}

	internal static class InyeccionesExtensiones
	{
		public static void ConfiguraOpciones(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones, IConfiguration p_configuracion)
			=> p_servicios.AddSingleton(p_configuracion);

		public static void ConfiguraServicios(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
			=> p_servicios.Add(p_opciones.Servicios());

		public static void ConfiguraInyecciones(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
			=> p_servicios.AddSingleton(p_opciones);
	}
}
