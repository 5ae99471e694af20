// Stand-in for the infoc SDK's BELNERENInfocCalls: the same reports as CMPInfocCalls under another name (GameOverBoard, MissionFrame, SceneDiamondsRewardManager), with its own state (missions scene, lives source, retry counts); the session id is the app's.
public class BELNERENInfocCalls : InfocCalls<BELNERENInfocCalls>
{
}
