// Stand-in for the infoc SDK's BELNERENInfocCalls: the same reports as CMPInfocCalls under another name (GameOverBoard, MissionFrame, SceneDiamondsRewardManager), with its own state (session id, missions scene, lives source, retry counts).
public class BELNERENInfocCalls : InfocCalls<BELNERENInfocCalls>
{
}
