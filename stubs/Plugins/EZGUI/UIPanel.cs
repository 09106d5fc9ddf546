// Stand-in for the EZ GUI plug-in: UIPanel, the plain panel.
public class UIPanel : UIPanelBase
{
}
