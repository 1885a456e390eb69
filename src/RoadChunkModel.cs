/*
 * Holds one road chunk's template and zone, tied to a game session through Init.
 */
using com.torvinex.pangolin.config;

public class RoadChunkModel
{
	public GameSessionModel GameSession;
	public RoadChunkTemplate Template;
	public ZoneTemplate Zone;
	public bool IsTransition = false;

	public readonly RoadRunner Runner = new RoadRunner();

	public void Init(GameSessionModel gameSessionModel)
	{
		GameSession = gameSessionModel;
	}
}
