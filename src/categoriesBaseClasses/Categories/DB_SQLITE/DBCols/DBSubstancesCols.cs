/*
 * Holds the single shared column list from which every substance table is built. Each entry gives
 * a column's SQL name and type, a property name, and the table names that include it. The table
 * builder walks the list in order, so the column order in each created table follows the order
 * here.
 */
using System.Collections.Generic;

namespace Categories.DB_SQLITE.DBCols
{
    public static class DBSubstancesCols
    {
        /// <summary>
        /// CSingleLiquid, CMixtureLiquid, CSingleGas, CMixtureGas, CSolid and CDust are the six
        /// tables the database creator makes. Wiki is tagged on Name, Alias, AboutSubstance and
        /// Type but is not among those six, so Type appears in none of them. The builder skips the
        /// ID entry and writes its own key. For example, CDust gets Name, Alias, Description,
        /// LowerHeatingValue_MJ_per_kg, CriticalDensityOfTheIncidentRadiantFlux_kW_dot_m__2,
        /// MassBurningRate_kg_per_m2_per_s, NKPV_g_per_m3 and AboutSubstance.
        /// </summary>
        public static readonly List<DBCol> db_cols = new List<DBCol>()
        {
            new DBColInt("ID", "", "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas","CSolid","CDust"),
            new DBColText("Name", "SubstanceName", "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas","CSolid", "CDust", "Wiki"),
            new DBColText("Alias", "Alias", "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas","CSolid", "CDust", "Wiki"),
            new DBColText("Description", "Description", "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas","CSolid", "CDust"),
            new DBColDouble("LowerHeatingValue_MJ_per_kg", "H", "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas","CSolid", "CDust"),
            new DBColDouble("CriticalDensityOfTheIncidentRadiantFlux_kW_dot_m__2", "q", "CSolid", "CDust"),
            new DBColDouble("MolarMass_kg_per_kmol", "Mmolar", "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas"),
            new DBColDouble("Density_kg_per_m3", "Ro_liquid", "CSingleLiquid", "CMixtureLiquid"),
            new DBColDouble("FlashPoint_C", "Tvsp", "CSingleLiquid", "CMixtureLiquid"),
            new DBColDouble("BoilingPoint_C", "Tkip", "CSingleLiquid", "CMixtureLiquid"),
            new DBColDouble("MaximumExplosionPressure_kPa", "Pmax", "CSingleLiquid", "CSingleGas"),
            new DBColDouble("NKPR_percent_of_volume", "Clow", "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas"),
            new DBColDouble("Coefficient_beta_StoichiometricCoefficientOfOxygenInTheCombustionReaction", "beta", "CSingleLiquid", "CSingleGas"),
            new DBColDouble("ConstantAntoine_A", "A", "CSingleLiquid", "CMixtureLiquid"),
            new DBColDouble("ConstantAntoine_B", "B", "CSingleLiquid", "CMixtureLiquid"),
            new DBColDouble("ConstantAntoine_Ca", "Ca", "CSingleLiquid", "CMixtureLiquid"),
            new DBColDouble("MassBurningRate_kg_per_m2_per_s", "psi", "CSingleLiquid", "CMixtureLiquid","CSolid", "CDust"),
            new DBColDouble("StraitArea_1LiterOfLiquidAtRoom_m2", "SpecificSquareInRoom", "CSingleLiquid", "CMixtureLiquid"),
            new DBColDouble("AreaOfTheStraitOf_1LiterOfFluidForOutdoorInstallation_m2", "SpecificSquareRoomOut", "CSingleLiquid", "CMixtureLiquid"),
            new DBColDouble("NKPV_g_per_m3", "nkpv", "CDust"),
            new DBColDouble("BoilingPointLiquefiedGas_C", "SUG_Tkip", "CSingleGas", "CMixtureGas"),
            new DBColDouble("DensityLiquefiedGas_kg_per_m3", "SUG_Ro_liquid", "CSingleGas", "CMixtureGas"),
            new DBColDouble("MolarHeatOfVaporization_J_per_mol", "SUG_L_Jpermol", "CSingleGas", "CMixtureGas"),
            new DBColDouble("StraitArea_LiquefiedGas_AtRoom_m2", "SUG_SpecificSquareInRoom", "CSingleGas", "CMixtureGas"),
            new DBColDouble("StraitArea_LiquefiedGas_ForOutdoor_m2", "SUG_SpecificSquareRoomOut", "CSingleGas", "CMixtureGas"),
            new DBColText("AboutSubstance", "", "CSingleLiquid", "CMixtureLiquid", "CSingleGas", "CMixtureGas", "CSolid", "CDust", "Wiki"),
            new DBColText("Type", "", "Wiki")
        };
    }
}
