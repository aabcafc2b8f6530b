/*
 * Holds the shared serializer settings and thin wrappers that read and write rooms, room lists and
 * batches with them.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace categories.ProjectBuilder
{
    public static class McpJson
    {
        /// <summary>Параметры десериализации/сериализации. Имена свойств читаются без учета регистра, допускаются комментарии
        /// и завершающие запятые; числа могут быть записаны строкой, дробная часть может разделяться запятой.</summary>
        public static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            AllowTrailingCommas = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            AllowOutOfOrderMetadataProperties = true,
            Converters = { new McpDoubleConverter(), new McpNullableDoubleConverter() },
        };

        public static string Serialize(McpRoom room) => JsonSerializer.Serialize(room, SerializerOptions);

        /// <summary>
        /// The literal JSON null deserializes to a null room rather than throwing.
        /// </summary>
        public static McpRoom DeserializeRoom(string json) => JsonSerializer.Deserialize<McpRoom>(json, SerializerOptions);

        public static string SerializeRooms(IEnumerable<McpRoom> rooms) => JsonSerializer.Serialize(rooms, SerializerOptions);

        public static List<McpRoom> DeserializeRooms(string json) => JsonSerializer.Deserialize<List<McpRoom>>(json, SerializerOptions);

        public static McpRoomBatch DeserializeBatch(string json) => JsonSerializer.Deserialize<McpRoomBatch>(json, SerializerOptions);

        public static McpRoomStubBatch DeserializeStubBatch(string json) => JsonSerializer.Deserialize<McpRoomStubBatch>(json, SerializerOptions);
    }
}
