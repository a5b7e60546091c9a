using Dalrazo.Redes.Servicios;

namespace Dalrazo.Blazor.Servicios
{
	/// <summary>
	/// Representa el servicio de cookies.
	/// </summary>
	public interface IServicioDeCookies
	{
	}

	/// <summary>
	/// Servicio de cookies.
	/// </summary>
	public class ServicioDeCookies : IServicioDeCookies
	{
	}

	/// <summary>
	/// Proveedor de la ruta de la API de una aplicación Hosted.
	/// </summary>
	public class ProveedorDeRutaDeApiHosted : IProveedorDeRutaDeApi
	{
		private readonly IServicioDePeticionesSpyApi peticiones;

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="ProveedorDeRutaDeApiHosted"/>.
		/// </summary>
		public ProveedorDeRutaDeApiHosted(IServicioDePeticionesSpyApi p_peticiones)
		{
			peticiones = p_peticiones;
		}

		/// <summary>
		/// Obtiene o establece la ruta base de la API.
		/// </summary>
		public string RutaBase { get; set; } = "";
	}
}
