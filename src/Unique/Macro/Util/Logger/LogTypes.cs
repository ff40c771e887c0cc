namespace Unique.Macro.Util.Logger
{
    /// <summary>
    /// 로그 라인의 주인(라인 앞의 [OWNER])
    /// 이름은 DateTime.ToString 포맷을 지나므로 포맷 문자가 없는 이름만 쓴다.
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
