internal enum ResultCode
{
    SystemError = -16,
    AccessDenied = -20
}
