/*
 * Starts the sample WebAssembly client: registers services through ArranqueDeEjemplo using the
 * host's configuration and environment, builds the host, prints the API base path read from the
 * resolved route provider, then runs until shutdown.
 */
using Dalrazo.Blazor.Aplicacion.WebAssembly;
using Dalrazo.Blazor.Servicios;
using Dalrazo.Inyecciones.Modelos;
using Dalrazo.Redes.Servicios;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

WebAssemblyHostBuilder v_constructor = WebAssemblyHostBuilder.CreateDefault(args);
v_constructor.Services.ConfigurarArranque(new ArranqueDeEjemplo(v_constructor.Configuration, v_constructor.HostEnvironment));
WebAssemblyHost v_anfitrion = v_constructor.Build();
// The cast requires the registered IProveedorDeRutaDeApi to be ProveedorDeRutaDeApiHosted; any
// other implementation throws InvalidCastException here.
Console.WriteLine("Ruta base de la API: " + ((ProveedorDeRutaDeApiHosted)v_anfitrion.Services.GetRequiredService<IProveedorDeRutaDeApi>()).RutaBase);
await v_anfitrion.RunAsync();

internal class ArranqueDeEjemplo : Arranque
{
	public ArranqueDeEjemplo(IConfiguration p_configuracion, IWebAssemblyHostEnvironment p_entorno)
		: base(p_configuracion, p_entorno)
	{
	}

	protected override IEnumerable<IModulo> Modulos => Array.Empty<IModulo>();
}
