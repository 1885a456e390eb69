using com.torvinex.sharedlang;

/// <summary>The language config in use (see ConfigHandleBase for where it comes from).</summary>
public class LangConfigHandler : ConfigHandleBase<LangConfig>
{
	private static LangConfigHandler instance;

	public static LangConfigHandler Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new LangConfigHandler();
			}
			return instance;
		}
	}

	private LangConfigHandler()
	{
	}

	public override string Name
	{
		get { return "LangConfig"; }
	}

	public override string Version
	{
		get { return Data.GetVersion(); }
	}
}
