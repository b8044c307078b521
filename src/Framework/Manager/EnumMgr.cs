/*
 * Defines numeric result codes and two auth kinds. The error codes are grouped by ten-thousands:
 * -1xxxx for parameter errors, -2xxxx for system errors, -3xxxx for SMS and member status, and
 * -4xxxx for results. Succeed is the only positive value.
 */
namespace Velveria.Framework.Manager
{
    public class EnumMgr
    {
        /// <summary>
        /// No member is 0, so default(ErrorCode) matches no name.
        /// </summary>
        public enum ErrorCode
        {
            Succeed = 1,

            // 파라미터 오류
            INVALID_ARGUMENT = -10000,
            /// <summary>
            /// Shares -10000 with INVALID_ARGUMENT, so (ErrorCode)(-10000) equals both and ToString
            /// may print either name; SYSTEM_ERROR and ServerError do the same at -20000.
            /// </summary>
            BadRequest = -10000,
            ParameterNULL = -10001,
            InvalidParameter = -10002,
            ErrorWebParam = -10003,
            Err_NotParameter = -10004,
            parammodelerror = -10005,
            UNDEFINED_ERROR_STATUS_PARAM = -10006,

            // 시스템 오류
            SYSTEM_ERROR = -20000,
            ServerError = -20000,
            Exception = -20001,
            TryCatchException = -20002,
            ErrorUnknown = -20003,
            Err_System = -20004,
            exceptionerror = -20005,
            UNDEFINED_ERROR_STATUS = -20006,
            UNDEFINED_ERROR_METHOD_STATUS = -20007,

            // SMS 인증, 회원 상태 (u_status)
            LZP_AUTHSMS_FAIL = -30000,
            LZP_USER_HP_DIFF = -30001,
            LZP_CANT_SENDSMS = -30002,
            LZP_RECEPTION_DENIED = -30003,
            LZP_SMS_SENDFAIL = -30004,
            LZP_AUTH_TIMEOVER = -30005,
            LZP_USER_SLEEPING = -30006,
            LZP_USER_HOLDING = -30007,
            LZP_USER_BLOCKED = -30008,

            // 결과
            RESULT_SMS_AUTH = -40001,
            RESULT_ALREADY_COMPLETED_TRANSACTION = -40002,
            RESULT_USER_IS_NOT_FOUND = -40003,
            RESULT_USER_SLEEPING = -40004,
            RESULT_USER_HOLDING = -40005,
            RESULT_NOT_CHECK_PASSWORD = -40006,
            RESULT_USER_BLOCKED = -40007,
            RESULT_USER_LEAVE = -40008,

            // 리뷰
            Err_ReviewWrite = -70008
        }

        public enum AuthType
        {
            JOIN = 1,
            LOGIN = 2
        }
    }
}
