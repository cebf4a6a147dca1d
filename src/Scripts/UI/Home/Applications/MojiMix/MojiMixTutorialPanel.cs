using TelneRen.UI;

/// <summary>
/// Explains the mixer the first time an ingredient is picked up in the tutorial
/// </summary>
public class MojiMixTutorialPanel : PanelBase
{
    public static MojiMixTutorialPanel Instance { get; private set; }

    protected override void Init()
    {
        base.Init();
        Instance = this;
        HideImmediate();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void HandleShow()
    {
        Show(true);
    }
}
