// Stand-in for Cysharp's UniTask (Cysharp.Threading.Tasks): the game's files name its namespace in
// using directives but call nothing in it here; a namespace of another assembly is only seen
// through a type in it, so its task type holds it, handing on to System.Threading.Tasks.
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    public readonly struct UniTask
    {
        public readonly Task Task;

        public UniTask(Task task)
        {
            Task = task;
        }
    }
}
