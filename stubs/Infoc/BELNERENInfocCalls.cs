// Stand-in for the infoc SDK's BELNERENInfocCalls: the same reports as CMPInfocCalls under another name (GameOverBoard, MissionFrame, SceneDiamondsRewardManager), sharing its state (session id, missions scene, retry counts).
public class BELNERENInfocCalls : CMPInfocCalls
{
}
