/*
 * Tests the startup by applying it to a plain service collection, with the test class itself as
 * the Arranque subclass. Fields set at the start of each test choose the modules and whether the
 * injection options are replaced. The adjust step writes into the same list the modules write to,
 * so that one list records the order of calls.
 */
using Dalrazo.Blazor.Servicios;
using Dalrazo.Inyecciones.Atributos;
using Dalrazo.Inyecciones.Configuraciones;
using Dalrazo.Inyecciones.Modelos;
using Dalrazo.Redes.Servicios;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Dalrazo.Blazor.Aplicacion.WebAssembly.Pruebas
{
	/// <summary>
	/// The attribute registers this class as Scoped while the adjust step registers it as
	/// singleton, so the last descriptor shows which registration ran later.
	/// </summary>
	[Servicio(typeof(Marcado), ServiceLifetime.Scoped)]
	public class Marcado
	{
	}

	internal class Entorno : IWebAssemblyHostEnvironment
	{
		public string Environment => "Pruebas";
		public string BaseAddress => "http://127.0.0.1:5000/";
	}

	internal class Modulo : IModulo, IServicioDeCookies
	{
		public List<string> pasos = new();

		public void ConfiguraServicios(ProveedorDeOpcionesDeInyeccion p_opciones, IConfiguration p_configuracion, string p_entorno)
		{
			pasos.Add(p_entorno);
			// The factory returns the module itself; with two modules, GetService resolves the
			// later registration.
			p_opciones.Servicios().IncluyeSingleton<IServicioDeCookies>(s => this);
		}
	}

	/// <summary>
	/// Pruebas de un arranque unido como en una aplicación.
	/// </summary>
	public class ArranqueTests : Arranque
	{
		private readonly List<string> pasos = new();
		private IModulo[] modulos = { };
		private bool reemplaza;

		public ArranqueTests() : base(new ConfigurationBuilder().Build(), new Entorno())
		{
		}

		protected override IEnumerable<IModulo> Modulos => modulos;

		/// <summary>
		/// When reemplaza is set, a new empty provider is returned instead of the base one; the
		/// replace test expects neither the modules nor the adjust step to run then.
		/// </summary>
		protected override ProveedorDeOpcionesDeInyeccion DameOpcionesDeInyeccionDeServicios(IConfiguration p_configuracion, IWebAssemblyHostEnvironment p_entorno, IEnumerable<IModulo> p_modulos)
			=> reemplaza ? new() : base.DameOpcionesDeInyeccionDeServicios(p_configuracion, p_entorno, p_modulos);

		protected override void AjustarOpcionesDeInyeccionDeServiciosPorDefecto(ProveedorDeOpcionesDeInyeccion p_opciones, IConfiguration p_configuracion, IWebAssemblyHostEnvironment p_entorno, IEnumerable<IModulo> p_modulos)
		{
			pasos.Add("ajuste");
			p_opciones.Servicios().IncluyeSingleton<Marcado, Marcado>();
		}

		private IServiceCollection Une()
		{
			IServiceCollection v_servicios = new ServiceCollection().AddLogging();
			v_servicios.ConfigurarArranque(this);
			return v_servicios;
		}

		[Fact]
		public void ResuelveLosServiciosPorDefecto()
		{
			IServiceProvider v_proveedor = Une().BuildServiceProvider();

			// GetRequiredService throws when a type is unregistered, so the loop itself is the
			// assertion.
			foreach (Type v_tipo in new[] { typeof(IServicioDePeticionesSpyApi), typeof(ProveedorDeAutorizacionSpyApiDeCookie), typeof(ProveedorDeClienteHttp), typeof(IServicioDeCookies), typeof(IStringLocalizer<Marcado>), typeof(ICorsService) })
				v_proveedor.GetRequiredService(v_tipo);
			// Two lookups returning the same instance show that the web service is a singleton.
			Assert.Same(v_proveedor.GetService<ServicioDePeticionesWeb>(), v_proveedor.GetService<ServicioDePeticionesWeb>());
			// Expects the base path to come from Entorno.BaseAddress, not the empty default.
			Assert.Equal("http://127.0.0.1:5000/", ((ProveedorDeRutaDeApiHosted)v_proveedor.GetRequiredService<IProveedorDeRutaDeApi>()).RutaBase);
		}

		[Fact]
		public void CorreLosModulosEnOrdenYElAjusteAlFinal()
		{
			Modulo v_ultimo = new() { pasos = pasos };
			modulos = new IModulo[] { new Modulo { pasos = pasos }, v_ultimo };

			Assert.Same(v_ultimo, Une().BuildServiceProvider().GetService<IServicioDeCookies>());
			// Trace: the first and second module each append the environment name, then the adjust
			// step appends ajuste last.
			Assert.Equal(new[] { "Pruebas", "Pruebas", "ajuste" }, pasos);
		}

		[Fact]
		public void RegistraLasClasesMarcadasTrasLasOpciones()
			=> Assert.Equal(ServiceLifetime.Scoped, Une().Last(d => d.ServiceType == typeof(Marcado)).Lifetime);

		[Fact]
		public void ReemplazarLasOpcionesDejaFueraLoPorDefecto()
		{
			reemplaza = true;
			modulos = new[] { new Modulo { pasos = pasos } };

			IServiceProvider v_proveedor = Une().BuildServiceProvider();

			// An empty list means neither the module nor the adjust step ran once the options were
			// replaced.
			Assert.Empty(pasos);
			Assert.Null(v_proveedor.GetService<IServicioDePeticionesSpyApi>());
			Assert.Null(v_proveedor.GetService<ICorsService>());
		}

		[Fact]
		public void ConversorDynamicLeeYEscribeUnObjetoAnidado()
		{
			JsonSerializerOptions v_opciones = Une().BuildServiceProvider().GetRequiredService<JsonSerializerOptions>();
			string v_json = "{\"edad\":30,\"peso\":60.5,\"hijos\":[{\"nombre\":\"Eva\",\"activa\":true,\"nada\":null}]}";

			dynamic v_valor = JsonSerializer.Deserialize<dynamic>(v_json, v_opciones)!;

			// 30 fits in Int64 so it reads as long; 60.5 fails TryGetInt64 and falls back to
			// double.
			Assert.IsType<long>(v_valor.edad);
			Assert.IsType<double>(v_valor.peso);
			Assert.Equal("Eva", v_valor.hijos[0].nombre);
			// Writing uses each value's runtime type, and the expected text equals the input
			// exactly, so key order, number forms and the null member must all survive.
			Assert.Equal(v_json, JsonSerializer.Serialize(v_valor, v_opciones));
		}
	}
}
