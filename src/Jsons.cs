using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalrazo.Jsons.Conversores
{
	/// <summary>
	/// Conversor JSON de valores dinámicos.
	/// </summary>
	public class ConversorDynamic : JsonConverter<object>
	{
		/// <summary>
		/// Lee un objeto como <see cref="ExpandoObject"/>, o una lista, texto, lógico, número o nulo.
		/// </summary>
		public override object? Read(ref Utf8JsonReader p_lector, Type p_tipo, JsonSerializerOptions p_opciones)
			=> p_lector.TokenType switch
			{
				JsonTokenType.StartObject => JsonSerializer.Deserialize<ExpandoObject>(ref p_lector, p_opciones),
				JsonTokenType.StartArray => JsonSerializer.Deserialize<List<object?>>(ref p_lector, p_opciones),
				JsonTokenType.String => p_lector.GetString(),
				JsonTokenType.Number when p_lector.TryGetInt64(out long v_entero) => v_entero,
				JsonTokenType.Number => p_lector.GetDouble(),
				JsonTokenType.True or JsonTokenType.False => p_lector.GetBoolean(),
				_ => null
			};

		/// <summary>
		/// Escribe un valor según su tipo en tiempo de ejecución.
		/// </summary>
		public override void Write(Utf8JsonWriter p_escritor, object p_valor, JsonSerializerOptions p_opciones)
			=> JsonSerializer.Serialize(p_escritor, p_valor, p_valor.GetType(), p_opciones);
	}
}
