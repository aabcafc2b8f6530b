using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using telrara.Executors;
using telrara.Info;


/// <summary>
/// Пространство имен шин данных программы.
/// </summary>
namespace telrara.Buses
{
    /// <summary>
    /// Статический объект - шина данных сообщений программы. 
    /// </summary>
    public static class MessageBus
    {
        /// <summary>
        /// Устанавливает контекст основного потока WPF-приложения.<br/>
        /// Обязательно вызвать это в начале работы приложения.<br/>
        /// Иначе система будет неправильно определять <c>IsMainThread</c> и <see cref="sendMessageInMainThread"/> не сработает.
        /// </summary>
        /// <param name="context">Контекст синхронизации основного потока.</param>
        /// <param name="mainThreadId">Идентификатор основного потока.</param>
        public static void setMainThreadContext(SynchronizationContext context, int mainThreadId)
        {
            // Until this is called, both main-thread send methods drop messages and isMainThread
            // returns false.
            _mainContext  = context;
            _mainThreadId = mainThreadId;
        }

        /// <summary>
        /// Был ли вызов на основном потоке WPF.
        /// </summary>
        public static bool isMainThread()
        {
            // A thread id of 0 means "not set", so every thread is reported as non-main until
            // setMainThreadContext is called.
            return _mainThreadId != 0 && _mainThreadId == Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Обработка сообщения в том потоке, где отправили сообщение.
        /// </summary>
        /// <param name="messageCode">Код сообщения.</param>
        /// <param name="message">Передаваемый аргумент.</param>
        public static void sendMessage(int messageCode, object? message)
        {
            // UPDATE_OBJECT_REPORT with no subscribers is dropped silently. Other unknown codes
            // are logged.
            if (_messageHandlers.ContainsKey(messageCode) == false)
            {
                if (messageCode == (int)MessageCode.UPDATE_OBJECT_REPORT)
                {
                    return;
                }
                LogBus.Logger.Warn($"Unknown messageCode: {(MessageCode)messageCode}");
                return;
            }

            MessageHandleDelegate? messageHandle = _messageHandlers[messageCode];
            if (messageHandle == null)
            {
                LogBus.Logger.Warn($"Handler for messageCode {(MessageCode)messageCode} is null");
                return;
            }

            // Runs synchronously on the caller's thread. A handler exception reaches the sender
            // and stops the remaining handlers of the multicast.
            messageHandle(message);
        }

        /// <summary>
        /// Обработка сообщения без аргумента в том потоке, где отправили сообщение.
        /// </summary>
        public static void sendMessage(int messageCode) => sendMessage(messageCode, null);

        /// <summary>
        /// Контекст основного потока (null, пока он не установлен).
        /// </summary>
        public static SynchronizationContext? MainContext => _mainContext;

        /// <summary>
        /// Отправить сообщение в основной поток WPF без ожидания завершения обработки.
        /// Используется из фоновых потоков, для которых выполняемый обработчик требует WPF-контекста
        /// (например, обновление представлений композитора). В основном потоке сообщение обрабатывается сразу.
        /// </summary>
        /// <param name="messageCode">Код сообщения.</param>
        /// <param name="message">Передаваемый аргумент.</param>
        public static void sendMessageInMainThread(int messageCode, object? message)
        {
            // Without a main context the message is dropped and nothing is logged.
            if (_mainContext == null) return;
            if (isMainThread() == false)
            {
                // Post returns immediately. Handler lookup happens later on the main thread, so
                // the subscribers at that moment receive the message.
                _mainContext.Post(_ => sendMessage(messageCode, message), null);
                return;
            }
            sendMessage(messageCode, message);
        }

        /// <summary>
        /// Отправить сообщение в обработку из любого потока, не дожидаясь завершения обработки.
        /// Обработчик выполняется в фоновом потоке, исходящий поток продолжает работу сразу.
        /// Используется инструментами, которые отправляют
        /// результирующие сообщения в фоне (например, UpdateAllViews после вычислений).
        /// </summary>
        /// <param name="messageCode">Код сообщения.</param>
        /// <param name="message">Передаваемый аргумент.</param>
        public static void sendMessageAsync(int messageCode, object? message)
        {
            // Проверка регистрации типа сообщения выполняется здесь же, синхронно, чтобы ошибка об
            // отсутствии обработчика сообщения не терялась при переносе отправки в фоновый поток.
            if (_messageHandlers.ContainsKey(messageCode) == false)
            {
                LogBus.Logger.Warn($"Unknown messageCode: {(MessageCode)messageCode}");
                return;
            }

            MessageHandleDelegate? handler = _messageHandlers[messageCode];
            if (handler == null)
            {
                LogBus.Logger.Warn($"Handler for messageCode {(MessageCode)messageCode} is null");
                return;
             }

            // The handler set captured above is used even if subscriptions change before the task
            // runs. Exceptions are logged, not rethrown to the sender.
            Task.Run(() =>
            {
                try
                {
                    handler(message);
                }
                catch (Exception ex)
                {
                    LogBus.Logger.Error(ex, $"Ошибка в обработчике сообщения {(MessageCode)messageCode}");
                }
            });
        }

        /// <summary>
        /// Отправить сообщение с запросом к исполнительным модулям.
        /// </summary>
        /// <param name="query">Запрос.</param>
        public static void sendQuery(IQuery query)
        {
            // Every query travels under the single QUERY code, so executors subscribe to that
            // code.
            sendMessage((int)MessageCode.QUERY, query);
        }

        /// <summary>
        /// Отправить запрос в основной поток WPF без ожидания результата.
        /// Используется из фоновых потоков.
        /// </summary>
        /// <param name="query">Запрос.</param>
        public static void sendQueryInMainThread(IQuery query)
        {
            if (_mainContext == null) return;
            if (isMainThread() == false)
            {
                // Предварительные setParameter в query должны быть выполнены в фоновом потоке до этого вызова.
                _mainContext.Post(_ => sendMessage((int)MessageCode.QUERY, query), null);
                return;
            }
            sendMessage((int)MessageCode.QUERY, query);
        }

        /// <summary>
        /// Отправить сообщение с запросом к исполнительным модулям.
        /// </summary>
        /// <param name="queryCode">Код запроса.</param>
        public static void sendQuery(int queryCode)
        {
            var query = new CQuery(queryCode);
            sendMessage((int)MessageCode.QUERY, query);
        }

        /// <summary>
        /// Отправить сообщение с запросом к исполнительным модулям.
        /// </summary>
        /// <param name="queryCode">Код запроса.</param>
        /// <param name="parameterName">Название параметра.</param>
        /// <param name="parameterValue">Значение параметра.</param>
        public static void sendQuery(int queryCode, string parameterName, object? parameterValue)
        {
            var query = new CQuery(queryCode, parameterName, parameterValue);
            sendMessage((int)MessageCode.QUERY, query);
        }

        /// <summary>
        /// Подписаться на сообщения шины.
        /// </summary>
        /// <param name="messageCode">Код сообщения.</param>
        /// <param name="onMessage">Обработка сообщения. Message - на входе.</param>
        /// <returns>Созданный обработчик, используемый для последующей отписки.</returns>
        public static object? subscribeToMessage(int messageCode, Action<object?> onMessage)
        {
            if (onMessage == null)
            {
                LogBus.Logger.Warn("onMessage is null");
                return null;
            }

            // Keep the returned object for unsubscribeFromMessage. The original Action is not a
            // MessageHandleDelegate, so passing it is rejected there.
            MessageHandleDelegate? messageHandle = onMessage.Invoke;

            // Subscribing the same action twice adds it twice, and it then runs twice per message.
            if (_messageHandlers.ContainsKey(messageCode))
            {
                if (_messageHandlers[messageCode] == null)
                {
                    _messageHandlers[messageCode] = messageHandle;
                }
                else
                {
                    // Handlers of one code run in subscription order.
                    _messageHandlers[messageCode] = (MessageHandleDelegate?)Delegate.Combine(_messageHandlers[messageCode], messageHandle);
                }
            }
            else
            {
                _messageHandlers.Add(messageCode, messageHandle);
            }

            return messageHandle;
        }

        /// <summary>
        /// Отписаться от сообщения шины.
        /// </summary>
        /// <param name="messageCode">Код сообщения.</param>
        /// <param name="messageHandle">Обработчик сообщения, полученный при подписке при вызове <see cref="subscribeToMessage"/>.</param>
        public static void unsubscribeFromMessage(int messageCode, object? messageHandle)
        {
            MessageHandleDelegate? messageHandleDelegate = messageHandle as MessageHandleDelegate;
            if (messageHandleDelegate == null)
            {
                LogBus.Logger.Warn("MessageHandle is null");
                return;
            }

            if (_messageHandlers.ContainsKey(messageCode) == false)
            {
                LogBus.Logger.Warn($"Unknown messageCode: {(MessageCode)messageCode}");
                return;
            }

            if (_messageHandlers[messageCode] != null)
            {
                // Delegate.Remove removes only the last occurrence of that handler.
                _messageHandlers[messageCode] = (MessageHandleDelegate?)Delegate.Remove(_messageHandlers[messageCode], messageHandleDelegate);
            }

            // Once no handlers remain, the code is removed. Later sends then treat it as unknown.
            if (_messageHandlers[messageCode] == null)
            {
                _messageHandlers.Remove(messageCode);
            }
        }

        /// <summary>
        /// Обработчик сообщения. Message - на входе.
        /// </summary>
        /// <param name="args">Передаваемый аргумент.</param>
        public delegate void MessageHandleDelegate(object? args);

        /// <summary>
        /// Активные обработчики сообщений системы.
        /// </summary>
        private static readonly Dictionary<int, MessageHandleDelegate?> _messageHandlers = [];

        /// <summary>
        /// Контекст основного потока приложения, используется для <see cref="sendMessageInMainThread"/>.
        /// Может быть <c>null</c>, если контекст не был установлен.
        /// </summary>
        private static SynchronizationContext? _mainContext = null;

        /// <summary>
        /// Идентификатор основного потока приложения, устанавливается при вызове <see cref="setMainThreadContext"/>
        /// и используется в <see cref="isMainThread"/>.
        /// </summary>
        private static int _mainThreadId = 0;
    }
}
