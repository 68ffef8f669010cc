/*
 * Widget kinds; None is 0, so an unset value defaults to None.
 */
namespace portal.Enums
{
    public enum WidgetType
    {
        None,
        HRMLeavingDetail,
        HRMGatePassDetail,
        HRMEmployeeDetail,
        EmployeesBirthdayAtMonth,
        BookMeetingRoom,
        BookVehicle,
    }
}
