/*
 * Defines the exception types used to classify failures: command and parameter errors, server,
 * network and internal errors, a family of database errors and numbered application errors. Most
 * of them offer the usual Exception constructors (none, a message, a message with an inner
 * exception) and carry no extra data, so callers tell them apart by type alone. Only DataError
 * adds an integer Code and prints it before the base text. Every type derives directly from
 * Exception, so catching one never catches another.
 */
using System;

namespace WelviRex.Exceptions
{
    /// <summary>
    /// Неверно указана команда
    /// </summary>
    public class InvalidCommand : Exception
    {
        public InvalidCommand()
        {
        }

        public InvalidCommand(string message) : base(message)
        {
        }

        public InvalidCommand(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
    /// <summary>
    /// Неверно указаны параметры команды
    /// </summary>
    public class InvalidParameter : Exception
    {
        /// <summary>
        /// Derives directly from Exception, so a catch for ServerError or InvalidCommand does not
        /// catch it.
        /// </summary>
        public InvalidParameter()
        {
        }

        public InvalidParameter(string message) : base(message)
        {
        }

        public InvalidParameter(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Общяя ошибка при задании команды или при передачи результата от сервера
    /// </summary>
    public class ServerError : Exception
    {
        /// <summary>
        /// Request.GetResult throws it for a missing or empty reply, and BradeLinServices.Parse
        /// throws it for any bad document, so one catch covers both cases.
        /// </summary>
        public ServerError()
        {
        }

        public ServerError(string message) : base(message)
        {
        }

        public ServerError(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Общяя ошибка сети
    /// </summary>
    public class NetworkError : Exception
    {
        /// <summary>
        /// Request.GetResult throws it after a WebException in a callback or after an abort,
        /// including the abort that follows the 10-second timeout.
        /// </summary>
        public NetworkError()
        {
        }

        public NetworkError(string message) : base(message)
        {
        }

        public NetworkError(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Общяя внутреняя ошибка приложения
    /// </summary>
    public class InternalError : Exception
    {
        /// <summary>
        /// Request.GetResult throws it when a callback failed with any exception other than
        /// WebException.
        /// </summary>
        public InternalError()
        {
        }

        public InternalError(string message) : base(message)
        {
        }

        public InternalError(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Общяя ошибка БД
    /// </summary>
    public class DataError : Exception
    {
        /// <summary>
        /// Only this constructor sets Code. The others leave it at 0, and since the property has no
        /// setter, Code cannot change after construction.
        /// </summary>
        public DataError(int code)
        {
            Code = code;
        }

        public DataError()
        {
        }

        public DataError(string message) : base(message)
        {
        }

        public DataError(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Код ошибки сервера
        /// </summary>
        public int Code { get; }

        public override string ToString()
        {
            // Puts the code on the first line: Code 5 gives Code: '5' followed by CRLF and then
            // the usual exception text with type, message and stack trace.
            return $"Code: '{Code}'\r\n"+base.ToString();
        }
    }

    /// <summary>
    /// Связвы или (взаимо)-блокирование
    /// </summary>
    public class DeadlockError : Exception
    {
        /// <summary>
        /// Derives from Exception and not from DataError, so a catch for DataError does not catch
        /// it. The same holds for every Data type that follows.
        /// </summary>
        public DeadlockError()
        {
        }

        public DeadlockError(string message) : base(message)
        {
        }

        public DeadlockError(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Попытка занесения дубликата строки в БД. 
    /// </summary>
    public class DataDuplicationError : Exception
    {
        public DataDuplicationError()
        {
        }
        public DataDuplicationError(string message) : base(message)
        {
        }
        public DataDuplicationError(string message, Exception innerException) : base(message, innerException)
        {
        }
    }    
    
    /// <summary>
    /// Попытка удаления строки в БД, на которую есть ссылки из других таблиц
    /// </summary>
    public class DataParentError : Exception
    {
        /// <summary>
        /// DataParentError, DataChildError, DataNullError and DataLargeError have only a
        /// parameterless constructor, so they carry no message of their own and report the default
        /// Exception text.
        /// </summary>
        public DataParentError()
        {
        }
    }    
    
    /// <summary>
    /// Попытка занесения строки в таблицу detail при отсутствии соответствующей строки в master
    /// </summary>
    public class DataChildError : Exception
    {
        public DataChildError()
        {
        }
    }    
    
    /// <summary>
    /// Попытка редактирования или удаления строки в БД при отсутствии её там
    /// </summary>
    public class DataAbsentError : Exception
    {
        public DataAbsentError()
        {
        }

        public DataAbsentError(string message) : base(message)
        {
        }

        public DataAbsentError(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// На месте значения в строке БД находится NULL.
    /// </summary>
    public class DataNullError : Exception
    {
        public DataNullError()
        {
        }
    }      
    
    /// <summary>
    /// Попытка переполнения поля в БД данными в абсолютном значении
    /// </summary>
    public class DataLargeError : Exception
    {
        public DataLargeError()
        {
        }
    }

    /// <summary>
    /// Ошибка не соответствия значения поля границам
    /// </summary>
    public class DataCheckError : Exception
    {
        /// <summary>
        /// Unlike DataLargeError, it accepts a message and an inner exception, so the value that
        /// broke the range can be reported.
        /// </summary>
        public DataCheckError()
        {
        }

        public DataCheckError(string message) : base(message)
        {
        }

        public DataCheckError(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    //ошибки в приложениях ................................

    public class ApplicationError0 : Exception
    {
        /// <summary>
        /// ApplicationError0 to ApplicationError5 differ only in type. A caller can throw and catch
        /// a chosen number without relying on the message text.
        /// </summary>
        public ApplicationError0()
        {
        }

        public ApplicationError0(string message) : base(message)
        {
        }

        public ApplicationError0(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class ApplicationError1 : Exception
    {
        public ApplicationError1()
        {
        }

        public ApplicationError1(string message) : base(message)
        {
        }

        public ApplicationError1(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class ApplicationError2 : Exception
    {
        public ApplicationError2()
        {
        }

        public ApplicationError2(string message) : base(message)
        {
        }

        public ApplicationError2(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class ApplicationError3 : Exception
    {
        public ApplicationError3()
        {
        }

        public ApplicationError3(string message) : base(message)
        {
        }

        public ApplicationError3(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class ApplicationError4 : Exception
    {
        public ApplicationError4()
        {
        }

        public ApplicationError4(string message) : base(message)
        {
        }

        public ApplicationError4(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class ApplicationError5 : Exception
    {
        public ApplicationError5()
        {
        }

        public ApplicationError5(string message) : base(message)
        {
        }

        public ApplicationError5(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

}
