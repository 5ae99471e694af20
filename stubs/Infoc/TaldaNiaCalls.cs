// Stand-in for the infoc SDK's TaldaNiaCalls: the same reports as CMPInfocCalls under another name (MissionsBoardController), sharing its state.
public class TaldaNiaCalls : CMPInfocCalls
{
}
