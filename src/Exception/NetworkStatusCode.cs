/*
 * Classifies network and account-management failures. Values are implicit, so UnknownError is 0
 * and inserting a member renumbers every later one.
 */
namespace Lantedor.DeviceIntegration.Protocol.Common.Exception
{
	public enum NetworkStatusCode
	{
		UnknownError,
		Unauthorized,
		BadRequest,
		NotFound,
		RequestTimeout,
		ForbiddenAuthScheme,
		ConnectionClosed,
		SecurityFailure,
		Forbidden,
		UsernameClash,
		PasswordTooLong,
		UsernameTooLong,
		Password,
		TooManyUsers,
		AnonymousNotAllowed,
		UsernameTooShort,
		UsernameMissing,
		PasswordTooWeak,
		FixedUser,
		OperationProhibited,
		AccountBlocked
	}
}
