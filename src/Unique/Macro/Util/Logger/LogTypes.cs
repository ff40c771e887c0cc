namespace Unique.Macro.Util.Logger
{
    /// <summary>
    /// 로그 라인의 주인(라인 앞의 [OWNER])
    /// </summary>
    public enum LogOwner
    {
        LOG,
    }

    /// <summary>
    /// 로그 종류 : UI 는 일반 로그(' : '), ADMIN_UI 는 관리자 로그(' // ')
    /// </summary>
    public enum LogType
    {
        UI,
        ADMIN_UI,
    }
}
