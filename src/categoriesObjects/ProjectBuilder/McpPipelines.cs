/*
 * Turns MCP pipeline descriptions into categories pipeline objects and hangs each one under an
 * existing combustible loading. Each method picks the in or out, liquid, gas or dust class and
 * passes only the fields that class takes. It then initializes the pipeline and sets the loading
 * as its parent.
 */
using categories.Objects;

namespace categories.ProjectBuilder;

/// <summary>
/// Вложение трубопроводов к горючей нагрузке.
/// </summary>
internal static class McpPipelines
{
	internal static void AttachLiquidInPipeline( CLoading loading, McpInPipeline mcpPipe )
	{
		// Liquid inflow takes flow but no pressure, while the gas variants below also pass
		// Pressure.
		var pipe = new CInPipelineLiquid( mcpPipe.Name, mcpPipe.InnerDiameter, mcpPipe.Length, mcpPipe.Flow );
		pipe.initialize();
		pipe.setParent( loading );
	}

	internal static void AttachLiquidOutPipeline( CLoading loading, McpOutPipeline mcpPipe )
	{
		var pipe = new COutPipelineLiquid( mcpPipe.Name, mcpPipe.InnerDiameter, mcpPipe.Length );
		pipe.initialize();
		pipe.setParent( loading );
	}

	internal static void AttachGasInPipeline( CLoading loading, McpInPipeline mcpPipe )
	{
		var pipe = new CInPipelineGas( mcpPipe.Name, mcpPipe.InnerDiameter, mcpPipe.Length, mcpPipe.Flow, mcpPipe.Pressure );
		pipe.initialize();
		pipe.setParent( loading );
	}

	internal static void AttachGasOutPipeline( CLoading loading, McpOutPipeline mcpPipe )
	{
		var pipe = new COutPipelineGas( mcpPipe.Name, mcpPipe.InnerDiameter, mcpPipe.Length, mcpPipe.Pressure );
		pipe.initialize();
		pipe.setParent( loading );
	}

	internal static void AttachDustInPipeline( CLoading loading, McpInPipeline mcpPipe )
	{
		// Dust inflow takes only name and flow, so InnerDiameter, Length and Pressure of the MCP
		// pipe are not used here.
		var pipe = new CInPipelineDust( mcpPipe.Name, mcpPipe.Flow );
		pipe.initialize();
		pipe.setParent( loading );
	}
}
