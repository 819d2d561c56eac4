// The host's part for the silviculture controllers: a bus with the stand-in for the machine's other
// services and the module on it. It prints each published event, then sends each line read from standard
// input, a message's type as C# writes it followed by its JSON, and prints the answer.
using System.Text.Json;
using Solribex;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.CasosDeUso.Silvicultura;
using Solribex.Maquina.Simulacao;

Bus bus = new();
MaquinaSimulada.Ler(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "maquina.json")).Registrar(bus);
ModuloControladoresSilvicultura.Registrar(bus);
bus.Subscribe(evento => Console.WriteLine($"evento: {evento}"));

Dictionary<string, Type> tipos = [];
foreach (Type tipo in typeof(ModuloControladoresSilvicultura).Assembly.GetExportedTypes().Concat(typeof(Bus).Assembly.GetExportedTypes()))
    tipos.TryAdd(tipo.Name, tipo);

while (Console.ReadLine() is string linha)
{
    if (string.IsNullOrWhiteSpace(linha))
        continue;
    try
    {
        string[] partes = linha.Trim().Split(' ', 2);
        object mensagem = JsonSerializer.Deserialize(partes.Length > 1 ? partes[1] : "", Tipo(partes[0]))!;
        Task resposta = bus.Send((dynamic)mensagem, CancellationToken.None);
        await resposta.NoSync();
        Console.WriteLine($"resposta: {resposta.GetType().GetProperty("Result")!.GetValue(resposta)}");
    }
    catch (Exception erro)
    {
        Console.WriteLine($"erro: {erro.Message}");
    }
}

/// The type a name stands for, generic arguments included: IniciarControlador<AvisosSubsolagem>.
Type Tipo(string nome)
{
    int inicio = nome.IndexOf('<');
    return inicio < 0 ? tipos[nome] : tipos[$"{nome[..inicio]}`1"].MakeGenericType(Tipo(nome[(inicio + 1)..^1]));
}
