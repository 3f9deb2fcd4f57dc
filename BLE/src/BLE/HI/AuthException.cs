using System;

namespace BLE.HI
{
    /// <summary>
    /// Device authentication error. ErrorCode holds the raw status byte, and
    /// ThrowAuthExceptionOnCode maps known codes to subclasses.
    /// </summary>
    public class AuthException : BLEDeviceException
    {
        /// <summary>
        /// Authentication process has not been started.
        /// <para>This is reported in response to a AuthData message when a AuthStart had not
        /// been sent first or authentication process has been interrupted by device reset.It may also
        /// be reported in response to any command if authentication had not been completed at the time of
        /// the response.</para>
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>
        /// </summary>
        public const byte FAIL_AUTH_NOT_STARTED = 0x01;
        /// <summary>
        /// Authentication this app intended was not completed within a time window.
        /// <para>This is reported in response to any command after a token is expired.</para>
        /// <para>OpCode Response: AuthData<br/>AuthStart<br/>ChangeConnectionProperties<br/>Enroll<br/>Other commands<br/>OpCode: error</para>
        /// </summary>
        public const byte FAIL_AUTH_TIMEOUT = 0x02;
        /// <summary>
        /// Authentication is blocked.
        /// <para>When a passcode is entered wrongly a number of max tries a knwon Hi is allowed to retry, authentication
        /// is blocked as a mean to limit brute force attempt to find the right code.</para>
        /// <para>OpCode Response: AuthData<br/>AuthStart<br/>ChangeConnectionProperties<br/>Enroll<br/>OpCode: error</para>
        /// </summary>        
        public const byte FAIL_AUTH_BLOCKED = 0x03;
        /// <summary>
        /// Certificate type in AuthData is not supported by Hi.
        /// <para>Hi or the service supporting the app does not support the certificate type.</para>
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>
        /// </summary>
        public const byte FAIL_CERTIFICATE_TYPE_NOT_SUPPORTED = 0x04;
        /// <summary>
        /// Type and index in AuthData is not supported.
        /// <para>The response is only given to AuthData: authentication with type would be successful
        /// but the Hi supports only a limited number of authentication indexes. These must be on
        /// the range indicated with 0x9D response. If that is the response to OpCode: AuthData it is
        /// the same as 0x0F.</para>
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>
        /// </summary>
        public const byte FAIL_TYPE_INDEX_NOT_SUPPORTED = 0x05;
        /// <summary>
        /// Input to function has illegal length.
        /// </summary>
        public const byte FAIL_INPUT_LENGTH_NOT_ACCEPTED = 0x06;
        /// <summary>
        /// Verification of signature failed.
        /// <para>Verification of signed certificate failed. Remember the signature in a certificate is only
        /// valid in certain time window.</para>
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>
        /// </summary>
        public const byte FAIL_SIGNATURE_VERIFICATION = 0x07;
        /// <summary>
        /// Hi cannot decypher cipher because of wrong size of cipher.
        /// <para>Hi uses a block cipher to decrypt incoming data so encrypted payload is always
        /// a multiplum of 16 bytes.</para>
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>
        /// </summary>
        public const byte FAIL_ENCRYPTION_LENGTH = 0x08;
        /// <summary>
        /// The plain text format is unknown.
        /// <para>Cipher was decryped with AES128/CCM, but cannot be intercepted as valid combined
        /// parameters and random random challenge list.</para>
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>
        /// </summary>
        public const byte FAIL_PLAINTEXT_PARAMETERS = 0x09;
        /// <summary>
        /// A token is needed for the app to obtain authentication.
        /// <para>The Hi requires an int128 contained in an encrypted string. The
        /// app will retrieve the encrypted string from the Token object
        /// and send it by a Token command. The Hi requires token to open up phase 2
        /// of authentication with AES128/CCM or phase 1 of authentication with method 0.</para>
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>
        /// </summary>
        public const byte FAIL_TOKEN_NEEDED = 0x0A;
        /// <summary>
        /// Token has caused AES decryption to fail.
        /// <para>The Hi requires an int128 contained in an encrypted string. The
        /// app will retrieve the encrypted string from the Token object
        /// and send it by a Token command. The Hi requires token to open up phase 2
        /// of authentication with AES128/CCM or phase 1 of authentication with method 0.</para>
        /// <para>OpCode Response: Token<br/>OpCode: error</para>
        /// </summary>
        public const byte FAIL_DECRYPT_ERROR = 0x0B;
        /// <summary>
        /// The token sent is not included in the list of tokens the Hi is currently
        /// valid for.
        /// <para>The Hi requires an int128 contained in an encrypted string. The
        /// app will retrieve the encrypted string from the Token object
        /// and send it by a Token command. The Hi requires token to open up phase 2
        /// of authentication with AES128/CCM or phase 1 of authentication with method 0.</para>
        /// <para>OpCode Response: Token<br/>OpCode: error</para>        
        /// </summary>        
        public const byte FAIL_TOKEN_NOT_ACCEPTED = 0x0C;
        /// <summary>
        /// Credentials were rejected for authentication.
        /// <para>The ticket does not fit the built-in certificates in the Hi.</para>
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>        
        /// </summary>        
        public const byte FAIL_CREDENTIALS_REJECTED = 0x0D;
        /// <summary>
        /// Authentication cannot be completed on this connection type.
        /// <para>The Hi can negotiate if authentication is accepted on an encrypted connection by
        /// indicating the property on a special service. Two properties can be used where one
        /// indicate if authentication is allowed at all and another indicating if authentication
        /// is allowed on an already encrypted connnection. The app can check this when trying to
        /// authenticate.</para>
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>        
        /// </summary>        
        public const byte FAIL_CONNECTION_TYPE_NOT_ACCEPTED = 0x0E;
        /// <summary>
        /// Type in AuthData is not supported by Hi.
        /// <para>Hi or the service supporting the app does not support the authentication type.</para>
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>        
        /// </summary>        
        public const byte FAIL_TYPE_NOT_SUPPORTED = 0x0F;
        /// <summary>
        /// Authentication with index field is not supported.
        /// <para>The index in field Parameters is not in range indicated by
        /// response 9D or authentication type is not supported.</para>
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>        
        /// </summary>        
        public const byte FAIL_INDEX_NOT_SUPPORTED = 0x10;
        /// <summary>
        /// Authentication method selected in Parameters not supported by Hi.
        /// <para>The method indicates that the app uses certain encryption to encrypt
        /// the passcode.</para>
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>        
        /// </summary>        
        public const byte FAIL_APP_AUTH_METHOD_NOT_SUPPORTED = 0x11;
        /// <summary>
        /// Encrypted passcode was not accepted.
        /// <para>Most likely the encrypted passcode was not encrypted using the exchanged key.</para>
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>        
        /// </summary>        
        public const byte FAIL_APP_AUTH_PASSCODE_NOT_ACCEPTED = 0x12;
        /// <summary>
        /// Hi cannot start authentication (range outside FW defines or passcode
        /// not set)
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>        
        /// </summary>        
        public const byte FAIL_AUTH_NOT_ACCEPTED = 0x13;
        /// <summary>
        /// Shared index for platform and hearing aid not implemented
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>        
        /// </summary>        
        public const byte FAIL_SHARED_INDEX_NOT_SUPPORTED = 0x14;        
        
        /// <summary>
        /// Hi is waiting for DFU reboot and will not respond to requests at this time
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>        
        /// </summary>        
        public const byte FAIL_HI_WAITS_FOR_REBOOT = 0x15;        
        /// <summary>
        /// Authentication interrupted by another authentication request, status lock expired or by a request having precedence
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>        
        /// </summary>        
        public const byte FAIL_AUTH_INTERRUPTED = 0x16;        
        /// <summary>
        /// Authentication type x and certificate were not accepted
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>        
        /// </summary>        
        public const byte FAIL_TYPE_AND_CERTIFICATE_NOT_ACCEPTED = 0x17;        
        /// <summary>
        /// Auth to HI is not ready yet, please wait.
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>        
        /// </summary>        
        public const byte FAIL_HI_NOT_READY_YET = 0x18;        
        
        /// <summary>
        /// HI is not ready yet, please wait before initializing another G740 authentication.
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>        
        /// </summary>        
        public const byte FAIL_HI_NOT_FINISHED_YET = 0x19;        
        
        /// <summary>
        /// Dfu File Hash calculation no-OK
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>        
        /// </summary>        
        public const byte FAIL_DFU_HASH_NOT_OK = 0x1A;                
        
        /// <summary>
        /// Dfu File Hash calculation fail - ilegal adress
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>        
        /// </summary>        
        public const byte FAIL_DFU_HASH_ILLIGAL_ADDR = 0x1B;                
        
        /// <summary>
        /// Blocked for the next 10 minutes, because there's being too many wrong passcode attempts.
        /// <para>OpCode Response: AuthData<br/>OpCode: error</para>        
        /// </summary>        
        public const byte FAIL_PASSCODE_BLOCKED = 0x1C;                        

        /// <summary>
        /// MIC validation error, device<>device
        /// <para>OpCode Response: VerifyMic<br/>OpCode: error</para>        
        /// </summary>        
        public const byte FAIL_MIC_MISMATCH = 0x1D;                        
        
        



        /// <summary>
        /// HI can refuse to do trusted bonding if ongoing or need more time to signal that bonding can be done. Open up a time window where retries are permitted.
        /// </summary>
        public const byte FAIL_NO_TRUSTED_BOND = 0xFF;
        /// <summary>
        /// HI can refuse to do trusted bonding.
        /// </summary>
        public const byte FAIL_WRONG_TRUSTED_BOND_METHOD = 0xFE;    // Consent true when negotiating consent false
        /// <summary>
        /// HI can refuse to do trusted bonding.
        /// </summary>
        public const byte FAIL_CANNOT_CREATE_TRUSTED_BOND = 0xFD;
        /// <summary>
        /// HI can refuse to do trusted bonding by closing down for communication establishment after a timeout.
        /// </summary>
        public const byte FAIL_TRUSTED_BOND_TIMEOUT = 0xFC; // try again

        /// <summary>
        /// Raw status byte reported by the device, kept as is even for codes without their own
        /// subclass.
        /// </summary>
        public readonly byte ErrorCode;

        public AuthException(IBLEDevice device, byte errorCode) : base(device)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Turns a device status byte into an exception. 0x00 means success and returns without
        /// throwing.
        /// </summary>
        internal static void ThrowAuthExceptionOnCode(IBLEDevice device, byte code)
        {
            switch (code)
            {
                case 0x00:
                    return;

                case FAIL_AUTH_NOT_STARTED: throw new AuthNotStartedException(device);
                case FAIL_AUTH_TIMEOUT: throw new AuthTimeOutException(device);
                case FAIL_AUTH_BLOCKED: throw new AuthBlockedException(device);
                case FAIL_CERTIFICATE_TYPE_NOT_SUPPORTED: throw new CertificateTypeNotSupportedException(device);
                case FAIL_TYPE_INDEX_NOT_SUPPORTED: throw new TypeIndexNotSupportedException(device);
                case FAIL_INPUT_LENGTH_NOT_ACCEPTED: throw new InputLengthNotSupportedException(device);
                case FAIL_SIGNATURE_VERIFICATION: throw new SignatureVerificationException(device);
                case FAIL_ENCRYPTION_LENGTH: throw new EncryptedLengthException(device);
                case FAIL_PLAINTEXT_PARAMETERS: throw new PlainTextParametersException(device);
                case FAIL_TOKEN_NEEDED: throw new TokenNeededException(device);
                case FAIL_DECRYPT_ERROR: throw new DecryptErrorException(device);
                case FAIL_TOKEN_NOT_ACCEPTED: throw new TokenNotAcceptedException(device);
                case FAIL_CREDENTIALS_REJECTED: throw new CredentialsRejectedException(device);
                case FAIL_CONNECTION_TYPE_NOT_ACCEPTED: throw new ConnectionTypeNotAcceptedException(device);
                case FAIL_TYPE_NOT_SUPPORTED: throw new TypeNotSupportedException(device);
                case FAIL_INDEX_NOT_SUPPORTED: throw new IndexNotSupportedException(device);
                case FAIL_APP_AUTH_METHOD_NOT_SUPPORTED: throw new AppAuthMethodNotSupportedException(device);
                case FAIL_APP_AUTH_PASSCODE_NOT_ACCEPTED: throw new AppAuthPasscodeNotAcceptedException(device);
                case FAIL_AUTH_NOT_ACCEPTED: throw new AuthNotAcceptedException(device);
                case FAIL_SHARED_INDEX_NOT_SUPPORTED: throw new SharedIndexNotSupportedException(device);
                case FAIL_HI_WAITS_FOR_REBOOT: throw new HIWaitsForRebootException(device);
                case FAIL_AUTH_INTERRUPTED: throw new AuthInterruptedException(device);
                case FAIL_TYPE_AND_CERTIFICATE_NOT_ACCEPTED: throw new TypeAndCertificateNotAcceptedException(device);
                case FAIL_HI_NOT_READY_YET: throw new HINotReadyYetException(device);
                case FAIL_HI_NOT_FINISHED_YET: throw new HINotFinishedYetException(device);
                case FAIL_DFU_HASH_NOT_OK: throw new DfuHashNokOkException(device);
                case FAIL_DFU_HASH_ILLIGAL_ADDR: throw new DfuHashIlligalAddrException(device);
                case FAIL_PASSCODE_BLOCKED: throw new PasscodeBlockedException(device);
                case FAIL_MIC_MISMATCH: throw new MicMismatchException(device);
                // Codes with no case here, including the trusted-bond codes 0xFC-0xFF, throw the
                // base AuthException with the raw code. Catch handlers for those subclasses are
                // therefore never reached from this method.
                default:
                    throw new AuthException(device, code);
            }
        }
    }

    /// <summary>
    /// Thrown for code 0x01: AuthData came without a prior AuthStart, or after a device reset.
    /// </summary>
    public class AuthNotStartedException : AuthException
    {
        public AuthNotStartedException(IBLEDevice device)
            : base(device, FAIL_AUTH_NOT_STARTED)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x02: the authentication token has expired.
    /// </summary>
    public class AuthTimeOutException : AuthException
    {
        public AuthTimeOutException(IBLEDevice device)
            : base(device, FAIL_AUTH_TIMEOUT)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x03: too many wrong passcodes.
    /// </summary>
    public class AuthBlockedException : AuthException
    {
        public AuthBlockedException(IBLEDevice device)
            : base(device, FAIL_AUTH_BLOCKED)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x04.
    /// </summary>
    public class CertificateTypeNotSupportedException : AuthException
    {
        public CertificateTypeNotSupportedException(IBLEDevice device)
            : base(device, FAIL_CERTIFICATE_TYPE_NOT_SUPPORTED)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x05.
    /// </summary>
    public class TypeIndexNotSupportedException : AuthException
    {
        public TypeIndexNotSupportedException(IBLEDevice device)
            : base(device, FAIL_TYPE_INDEX_NOT_SUPPORTED)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x06.
    /// </summary>
    public class InputLengthNotSupportedException : AuthException
    {
        public InputLengthNotSupportedException(IBLEDevice device)
            : base(device, FAIL_INPUT_LENGTH_NOT_ACCEPTED)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x07.
    /// </summary>
    public class SignatureVerificationException : AuthException
    {
        public SignatureVerificationException(IBLEDevice device)
            : base(device, FAIL_SIGNATURE_VERIFICATION)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x08: the encrypted payload is not a multiple of 16 bytes.
    /// </summary>
    public class EncryptedLengthException : AuthException
    {
        public EncryptedLengthException(IBLEDevice device)
            : base(device, FAIL_ENCRYPTION_LENGTH)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x09.
    /// </summary>
    public class PlainTextParametersException : AuthException
    {
        public PlainTextParametersException(IBLEDevice device)
            : base(device, FAIL_PLAINTEXT_PARAMETERS)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x0A: a Token command must be sent first.
    /// </summary>
    public class TokenNeededException : AuthException
    {
        public TokenNeededException(IBLEDevice device)
            : base(device, FAIL_TOKEN_NEEDED)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x0B.
    /// </summary>
    public class DecryptErrorException : AuthException
    {
        public DecryptErrorException(IBLEDevice device)
            : base(device, FAIL_DECRYPT_ERROR)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x0C.
    /// </summary>
    public class TokenNotAcceptedException : AuthException
    {
        public TokenNotAcceptedException(IBLEDevice device)
            : base(device, FAIL_TOKEN_NOT_ACCEPTED)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x0D.
    /// </summary>
    public class CredentialsRejectedException : AuthException
    {
        public CredentialsRejectedException(IBLEDevice device)
            : base(device, FAIL_CREDENTIALS_REJECTED)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x0E.
    /// </summary>
    public class ConnectionTypeNotAcceptedException : AuthException
    {
        public ConnectionTypeNotAcceptedException(IBLEDevice device)
            : base(device, FAIL_CONNECTION_TYPE_NOT_ACCEPTED)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x0F.
    /// </summary>
    public class TypeNotSupportedException : AuthException
    {
        public TypeNotSupportedException(IBLEDevice device)
            : base(device, FAIL_TYPE_NOT_SUPPORTED)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x10.
    /// </summary>
    public class IndexNotSupportedException : AuthException
    {
        public IndexNotSupportedException(IBLEDevice device)
            : base(device, FAIL_INDEX_NOT_SUPPORTED)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x11.
    /// </summary>
    public class AppAuthMethodNotSupportedException : AuthException
    {
        public AppAuthMethodNotSupportedException(IBLEDevice device)
            : base(device, FAIL_APP_AUTH_METHOD_NOT_SUPPORTED)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x12.
    /// </summary>
    public class AppAuthPasscodeNotAcceptedException : AuthException
    {
        public AppAuthPasscodeNotAcceptedException(IBLEDevice device)
            : base(device, FAIL_APP_AUTH_PASSCODE_NOT_ACCEPTED)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x13.
    /// </summary>
    public class AuthNotAcceptedException : AuthException
    {
        public AuthNotAcceptedException(IBLEDevice device)
            : base(device, FAIL_AUTH_NOT_ACCEPTED)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x14.
    /// </summary>
    public class SharedIndexNotSupportedException : AuthException
    {
        public SharedIndexNotSupportedException(IBLEDevice device)
            : base(device, FAIL_SHARED_INDEX_NOT_SUPPORTED)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x15.
    /// </summary>
    public class HIWaitsForRebootException : AuthException
    {
        public HIWaitsForRebootException(IBLEDevice device)
            : base(device, FAIL_HI_WAITS_FOR_REBOOT)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x16.
    /// </summary>
    public class AuthInterruptedException : AuthException
    {
        public AuthInterruptedException(IBLEDevice device)
            : base(device, FAIL_AUTH_INTERRUPTED)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x17.
    /// </summary>
    public class TypeAndCertificateNotAcceptedException : AuthException
    {
        public TypeAndCertificateNotAcceptedException(IBLEDevice device)
            : base(device, FAIL_TYPE_AND_CERTIFICATE_NOT_ACCEPTED)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x18: the app should wait and retry.
    /// </summary>
    public class HINotReadyYetException : AuthException
    {
        public HINotReadyYetException(IBLEDevice device)
            : base(device, FAIL_HI_NOT_READY_YET)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x19.
    /// </summary>
    public class HINotFinishedYetException : AuthException
    {
        public HINotFinishedYetException(IBLEDevice device)
            : base(device, FAIL_HI_NOT_FINISHED_YET)
        {
        }
    }

    /// <summary>
    /// Carries code 0xFC. ThrowAuthExceptionOnCode never creates it, so it must be thrown directly.
    /// </summary>
    public class TrustedBondTimeoutException : AuthException
    {
        public TrustedBondTimeoutException(IBLEDevice device)
            : base(device, FAIL_TRUSTED_BOND_TIMEOUT)
        {
        }
    }

    /// <summary>
    /// Carries code 0xFD. It is only thrown directly, not through ThrowAuthExceptionOnCode.
    /// </summary>
    public class CannotCreateTrustedBondException : AuthException
    {
        public CannotCreateTrustedBondException(IBLEDevice device)
            : base(device, FAIL_CANNOT_CREATE_TRUSTED_BOND)
        {
        }
    }

    /// <summary>
    /// Carries code 0xFE. It is only thrown directly, not through ThrowAuthExceptionOnCode.
    /// </summary>
    public class WrongTrustedBondMethodException : AuthException
    {
        public WrongTrustedBondMethodException(IBLEDevice device)
            : base(device, FAIL_WRONG_TRUSTED_BOND_METHOD)
        {
        }
    }

    /// <summary>
    /// Carries code 0xFF. It is only thrown directly, not through ThrowAuthExceptionOnCode.
    /// </summary>
    public class NoTrustedBondException : AuthException
    {
        public NoTrustedBondException(IBLEDevice device)
            : base(device, FAIL_NO_TRUSTED_BOND)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x1A.
    /// </summary>
    public class DfuHashNokOkException : AuthException
    {
        public DfuHashNokOkException(IBLEDevice device)
            : base(device, FAIL_DFU_HASH_NOT_OK)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x1B.
    /// </summary>
    public class DfuHashIlligalAddrException : AuthException
    {
        public DfuHashIlligalAddrException(IBLEDevice device)
            : base(device, FAIL_DFU_HASH_ILLIGAL_ADDR)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x1C.
    /// </summary>
    public class PasscodeBlockedException : AuthException
    {
        public PasscodeBlockedException(IBLEDevice device)
            : base(device, FAIL_PASSCODE_BLOCKED)
        {
        }
    }

    /// <summary>
    /// Thrown for code 0x1D.
    /// </summary>
    public class MicMismatchException : AuthException
    {
        public MicMismatchException(IBLEDevice device)
            : base(device, FAIL_MIC_MISMATCH)
        {
        }
    }    
}
