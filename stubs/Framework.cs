// Stand-in for the maker's application framework: the NoSync await helper, the message bus with its
// command, query and event contracts, and the domain event base. Written from this service's calls only.
using System.Runtime.CompilerServices;
using Solribex.Framework.Aplicacao.Messaging;

namespace Solribex
{
    public static class ExtensoesTask
    {
        /// <summary>Awaits without returning to the caller's synchronisation context.</summary>
        public static ConfiguredTaskAwaitable NoSync(this Task tarefa) => tarefa.ConfigureAwait(false);

        /// <summary>Awaits without returning to the caller's synchronisation context.</summary>
        public static ConfiguredTaskAwaitable<T> NoSync<T>(this Task<T> tarefa) => tarefa.ConfigureAwait(false);
    }
}

namespace Solribex.Framework.Modelo
{
    /// <summary>Outcome of an operation on an aggregate.</summary>
    public abstract record DomainEvent;

    /// <summary>The one outcome of a change that was carried out.</summary>
    public sealed record AlteracaoRealizada : DomainEvent
    {
        public static readonly AlteracaoRealizada Corretamente = new();

        private AlteracaoRealizada()
        {
        }
    }
}

namespace Solribex.Framework.Aplicacao.Messaging
{
    /// <summary>A message whose handler answers a <typeparamref name="TResposta"/>.</summary>
    public interface Message<TResposta>;

    public interface Command<TResposta> : Message<TResposta>;

    public interface Query<TResposta> : Message<TResposta>;

    public interface EventPublisher
    {
        void Publish(object evento);
    }

    public interface CommandHandler<TCommand, TResposta> where TCommand : Command<TResposta>
    {
        Task<TResposta> Handle(TCommand command, EventPublisher eventPublisher, CancellationToken cancellationToken);
    }

    public interface QueryHandler<TQuery, TResposta> where TQuery : Query<TResposta>
    {
        Task<TResposta> Handle(TQuery query, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Hands each message to the one handler registered for its type, and each published event to
    /// every subscriber.
    /// </summary>
    public sealed class Bus : EventPublisher
    {
        readonly Dictionary<Type, Func<object, CancellationToken, Task<object?>>> handlers = [];
        readonly List<Action<object>> assinantes = [];

        public void Register<TCommand, TResposta>(CommandHandler<TCommand, TResposta> handler) where TCommand : Command<TResposta> =>
            handlers[typeof(TCommand)] = async (mensagem, cancellationToken) => await handler.Handle((TCommand)mensagem, this, cancellationToken).NoSync();

        public void Register<TQuery, TResposta>(QueryHandler<TQuery, TResposta> handler) where TQuery : Query<TResposta> =>
            handlers[typeof(TQuery)] = async (mensagem, cancellationToken) => await handler.Handle((TQuery)mensagem, cancellationToken).NoSync();

        public void Subscribe(Action<object> assinante) => assinantes.Add(assinante);

        public void Publish(object evento)
        {
            foreach (Action<object> assinante in assinantes)
                assinante(evento);
        }

        public async Task<TResposta> Send<TResposta>(Message<TResposta> message, CancellationToken cancellationToken) =>
            (TResposta)(await handlers[message.GetType()](message, cancellationToken).NoSync())!;
    }
}
