// Stand-in for the evaluation service's EvaluetService (Evaluate.Service, an outside product): the
// web's ParameterSplicing only makes one and calls none of its members.
namespace Evaluate.Service
{
    public class EvaluetService
    {
    }
}
