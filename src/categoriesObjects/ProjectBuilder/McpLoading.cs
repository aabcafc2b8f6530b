/*
 * Polymorphic base for every loading kind. The "$type" discriminator in the JSON selects one of
 * six concrete classes. Each one supplies a display name and builds its calculation object.
 */
using categories.BaseClasses;
using categories.Objects;
using System.Text.Json.Serialization;

namespace categories.ProjectBuilder
{
    [JsonDerivedType(typeof(McpSolidLoading), "solidLoading")]
    [JsonDerivedType(typeof(McpDustLoading), "dustLoading")]
    [JsonDerivedType(typeof(McpLiquidLoading), "liquidLoading")]
    [JsonDerivedType(typeof(McpGasLoading), "gasLoading")]
    [JsonDerivedType(typeof(McpLiquefiedGasLoading), "liquefiedGasLoading")]
    [JsonDerivedType(typeof(McpNonburnableLoading), "nonburnableLoading")]
    public abstract class McpLoading
    {
        /// <summary>
        /// Internal, so System.Text.Json's default rules neither read nor write it; the name always
        /// comes from resources.
        /// </summary>
        internal abstract string Name { get; }
        /// <summary>
        /// Each override returns an initialised calculation loading, with its substance and child
        /// objects already attached.
        /// </summary>
        internal abstract CLoading GetCategoriesObject();
    }
}
