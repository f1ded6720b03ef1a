// Remote Config에 보내는 사용자/앱 속성 (비어 있음)
public partial class Patcher
{
    public struct userAttributes { }
    public struct appAttributes { }
}
