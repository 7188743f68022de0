using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using TorchSharp;
using TorchSharp.Modules;

namespace Cyvivex
{
  /// <summary>
  /// LoRA fine-tuning loops (SFT, DPO, RL) over an adapted model (Lora.applyLora): only the
  /// adapters train, with AdamW, the warmup + cosine learning rate of Training.computeLearningRate
  /// and gradient clipping at the config's GradClip. Each optimizer step is reported to onStep.
  /// </summary>
  public static partial class FineTuning
  {
    /// <summary>Writes the model's LoRA adapters to path (Lora.saveAdapters).</summary>
    public static void saveLoraAdapters(Model.CyvivexModel model, string path)
    {
      Lora.saveAdapters(model, path);
    }

    /// <summary>AdamW over the adapters only, with the config's betas and weight decay.</summary>
    internal static AdamW createLoraOptimizer(Model.CyvivexModel model, Types.TrainingConfig config)
    {
      return torch.optim.AdamW(Lora.trainableParameters(model), config.LearningRate, config.Beta1, config.Beta2, 1e-8, config.WeightDecay);
    }

    /// <summary>Sets the scheduled learning rate, clips the adapters' gradients and steps.</summary>
    internal static float optimizerStep(AdamW optimizer, Model.CyvivexModel model, Types.TrainingConfig config, int step, int totalSteps)
    {
      float lr = Training.computeLearningRate(step, totalSteps, config);
      foreach (var group in optimizer.ParamGroups)
      {
        group.LearningRate = lr;
      }
      if (config.GradClip > 0f)
      {
        torch.nn.utils.clip_grad_norm_(Lora.trainableParameters(model), config.GradClip);
      }
      optimizer.step();
      // The memory options act as in train: INT8-rounded moments, and a flush after each update.
      if (config.MomentQuantization is Types.MomentQuantization.Int8Moments int8)
      {
        Training.quantizeMoments(optimizer, int8.Item);
      }
      optimizer.zero_grad();
      if (config.MemoryStrategy.AggressiveFlush)
      {
        GC.Collect();
      }
      return lr;
    }

    /// <summary>
    /// Runs a forward and backward pass in its own dispose scope, the loss divided by parts (the
    /// batches whose gradients one optimizer step gathers); with the straight-through estimator
    /// (as in train) the pass sees INT8-rounded weights and the full-precision weights are
    /// restored afterwards. Returns the undivided loss.
    /// </summary>
    internal static float lossAndBackward(Model.CyvivexModel model, Types.TrainingConfig config, int parts, Func<torch.Tensor> loss)
    {
      using (var scope = torch.NewDisposeScope())
      {
        var steWeights = config.Ste.Estimator ? Training.applySteQuantization(model) : null;
        try
        {
          torch.Tensor value = loss();
          (value / (double)parts).backward();
          return value.item<float>();
        }
        finally
        {
          if (steWeights != null)
          {
            Training.restoreSteWeights(steWeights);
          }
        }
      }
    }

    /// <summary>
    /// The loop of the three methods: config.Epochs passes over the items, shuffled, in batches of
    /// BatchSize. Each group of GradientAccumulationSteps batches (the last of an epoch may be
    /// shorter) is prepared once and then takes `iterations` optimizer steps, each over the summed
    /// gradients of the group's batches, as train accumulates. Prepared batches that hold tensors
    /// are disposed after their group. Returns the last step's loss.
    /// </summary>
    internal static float trainInGroups<T, TBatch>(Model.CyvivexModel model, T[] items, Types.TrainingConfig config, int iterations,
      Func<T[], TBatch> prepare, Func<TBatch, torch.Tensor> batchLoss, Func<TBatch, long> batchTokens, FSharpFunc<FineTuningStepInfo, Unit> onStep)
    {
      int accumulation = Math.Max(1, config.GradientAccumulationSteps);
      int batchesPerEpoch = (items.Length + config.BatchSize - 1) / config.BatchSize;
      int totalSteps = Math.Max(1, (batchesPerEpoch + accumulation - 1) / accumulation * config.Epochs * iterations);
      AdamW optimizer = createLoraOptimizer(model, config);
      var rng = new Random(config.Seed);
      var watch = Stopwatch.StartNew();
      long tokens = 0;
      int step = 0;
      float lastLoss = float.NaN;
      for (int epoch = 0; epoch < config.Epochs; epoch++)
      {
        foreach (T[][] group in chunk(chunk(items.OrderBy(_ => rng.Next()).ToArray(), config.BatchSize), accumulation))
        {
          TBatch[] batches = group.Select(prepare).ToArray();
          for (int it = 0; it < iterations; it++)
          {
            lastLoss = batches.Select(b => lossAndBackward(model, config, batches.Length, () => batchLoss(b))).Average();
            tokens += batches.Sum(batchTokens);
            float lr = optimizerStep(optimizer, model, config, step, totalSteps);
            step++;
            onStep.Invoke(new FineTuningStepInfo(step, totalSteps, lastLoss, lr, tokens, watch.Elapsed));
          }
          foreach (TBatch batch in batches)
          {
            (batch as IDisposable)?.Dispose();
          }
        }
      }
      return lastLoss;
    }

    /// <summary>Batches in order, batchSize items each (the last one may be shorter).</summary>
    internal static T[][] chunk<T>(T[] items, int batchSize) =>
      Enumerable.Range(0, (items.Length + batchSize - 1) / batchSize)
        .Select(i => items.Skip(i * batchSize).Take(batchSize).ToArray())
        .ToArray();

    /// <summary>Rows padded to the longest with pad, as a [rows, longest] int64 tensor.</summary>
    internal static torch.Tensor padRows(int[][] rows, long pad, torch.Device device)
    {
      int width = Math.Max(1, rows.Max(r => r.Length));
      long[] data = new long[rows.Length * width];
      for (int i = 0; i < rows.Length; i++)
      {
        for (int j = 0; j < width; j++)
        {
          data[i * width + j] = j < rows[i].Length ? rows[i][j] : pad;
        }
      }
      return torch.tensor(data, new long[] { rows.Length, width }, torch.int64, device);
    }

    // ──── SFT ────────────────────────────────────────────────────────

    /// <summary>
    /// Supervised fine-tuning: next-token cross entropy (Training.computeLoss) on the labels of
    /// each tokenized example; prompt positions masked with -100 do not count. Returns the last
    /// step's loss.
    /// </summary>
    public static float trainSft(
      Model.CyvivexModel model,
      Types.TokenizedSftExample[] examples,
      Types.TrainingConfig config,
      torch.Device device,
      FSharpFunc<FineTuningStepInfo, Unit> onStep)
    {
      int vocabSize = model.Config.VocabSize;
      model.train();
      return trainInGroups(model, examples, config, 1, batch => batch,
        batch => Training.computeLoss(
          model.forward(padRows(batch.Select(e => e.InputIds).ToArray(), 0L, device)),
          padRows(batch.Select(e => e.Labels).ToArray(), -100L, device), vocabSize),
        batch => batch.Sum(e => (long)e.SequenceLength), onStep);
    }

    // ──── DPO ────────────────────────────────────────────────────────

    /// <summary>
    /// DPO loss over a batch: with h = (πc − πr) − (refc − refr), the summed log-probabilities of
    /// the chosen (c) and rejected (r) responses under the policy (π) and the frozen reference,
    /// the loss is mean((1 − ε)·−log σ(β·h) + ε·−log σ(−β·h)), ε the label smoothing. It is log 2
    /// when the policy equals the reference and falls as the policy prefers the chosen response.
    /// </summary>
    public static torch.Tensor computeDpoLoss(
      torch.Tensor policyChosen, torch.Tensor policyRejected,
      torch.Tensor referenceChosen, torch.Tensor referenceRejected,
      float beta, float labelSmoothing)
    {
      torch.Tensor h = (policyChosen - policyRejected) - (referenceChosen - referenceRejected);
      torch.Tensor preferred = -torch.nn.functional.logsigmoid(h * (double)beta);
      torch.Tensor reversed = -torch.nn.functional.logsigmoid(h * (double)(-beta));
      return (preferred * (double)(1f - labelSmoothing) + reversed * (double)labelSmoothing).mean();
    }

    /// <summary>
    /// Summed log-probabilities of each row's response tokens: rows are prompt + response,
    /// promptLengths[i] tokens of prompt; the response is everything after it.
    /// </summary>
    internal static torch.Tensor responseLogProbs(Model.CyvivexModel model, int[][] rows, int[] promptLengths, torch.Device device)
    {
      var (logProbs, mask) = completionTokenLogProbs(model, rows, promptLengths, device);
      return (logProbs * mask).sum(1);
    }

    /// <summary>
    /// Direct preference optimization of the adapted policy against the frozen reference model.
    /// Returns the last step's loss.
    /// </summary>
    public static float trainDpo(
      Model.CyvivexModel policy,
      Model.CyvivexModel reference,
      Types.TokenizedDpoExample[] examples,
      Types.TrainingConfig config,
      float beta,
      float labelSmoothing,
      torch.Device device,
      FSharpFunc<FineTuningStepInfo, Unit> onStep)
    {
      policy.train();
      reference.eval();
      return trainInGroups(policy, examples, config, 1,
        batch => Tuple.Create(
          batch.Select(e => e.PromptIds.Concat(e.ChosenIds).ToArray()).ToArray(),
          batch.Select(e => e.PromptIds.Concat(e.RejectedIds).ToArray()).ToArray(),
          batch.Select(e => e.PromptLength).ToArray()),
        pairs =>
        {
          var (chosen, rejected, promptLengths) = pairs;
          torch.Tensor refChosen, refRejected;
          using (torch.no_grad())
          {
            refChosen = responseLogProbs(reference, chosen, promptLengths, device);
            refRejected = responseLogProbs(reference, rejected, promptLengths, device);
          }
          return computeDpoLoss(
            responseLogProbs(policy, chosen, promptLengths, device), responseLogProbs(policy, rejected, promptLengths, device),
            refChosen, refRejected, beta, labelSmoothing);
        },
        pairs => pairs.Item1.Sum(r => (long)r.Length) + pairs.Item2.Sum(r => (long)r.Length), onStep);
    }

    // ──── RL ─────────────────────────────────────────────────────────

    /// <summary>
    /// Samples count completions of one prompt at the given temperature, each up to maxTokens
    /// tokens; a completion ends at endToken (kept) when one is given. Returns the completion ids.
    /// </summary>
    internal static int[][] sampleCompletions(Model.CyvivexModel model, int[] prompt, int count, int maxTokens, float temperature, int endToken, torch.Device device)
    {
      var completions = Enumerable.Range(0, count).Select(_ => new List<int>()).ToArray();
      var done = new bool[count];
      using (torch.no_grad())
      using (var scope = torch.NewDisposeScope())
      {
        model.eval();
        for (int t = 0; t < maxTokens && done.Any(d => !d); t++)
        {
          int[][] rows = completions.Select(c => prompt.Concat(c).ToArray()).ToArray();
          torch.Tensor input = padRows(rows, 0L, device);
          torch.Tensor logits = model.forward(input).select(1, input.shape[1] - 1).to(torch.float32);
          torch.Tensor next = temperature > 0f
            ? torch.multinomial(torch.nn.functional.softmax(logits / (double)temperature, -1), 1).squeeze(-1)
            : logits.argmax(-1);
          long[] ids = next.cpu().data<long>().ToArray();
          for (int i = 0; i < count; i++)
          {
            if (done[i])
            {
              continue;
            }
            completions[i].Add((int)ids[i]);
            if (ids[i] == endToken)
            {
              done[i] = true;
            }
          }
        }
      }
      return completions.Select(c => c.ToArray()).ToArray();
    }

    /// <summary>
    /// Advantages of one group's rewards: GRPO normalizes within the group ((r − mean) / (std +
    /// 1e-4)); REINFORCE++ with a baseline subtracts the group mean (the batch is normalized by
    /// the caller).
    /// </summary>
    internal static float[] groupAdvantages(Types.RlAlgorithm algorithm, float[] rewards)
    {
      float mean = rewards.Average();
      if (algorithm.IsGRPO)
      {
        float std = (float)Math.Sqrt(rewards.Select(r => (r - mean) * (r - mean)).Average());
        return rewards.Select(r => (r - mean) / (std + 1e-4f)).ToArray();
      }
      return rewards.Select(r => r - mean).ToArray();
    }

    /// <summary>Per-token log-probabilities of the completion part of each row, and its mask.</summary>
    internal static Tuple<torch.Tensor, torch.Tensor> completionTokenLogProbs(Model.CyvivexModel model, int[][] rows, int[] promptLengths, torch.Device device)
    {
      torch.Tensor input = padRows(rows, 0L, device);
      long width = input.shape[1];
      var maskData = new float[rows.Length * (width - 1)];
      for (int i = 0; i < rows.Length; i++)
      {
        // Position t predicts token t + 1, so response token j (j >= promptLength) is scored at j - 1.
        for (int j = Math.Max(1, promptLengths[i]); j < rows[i].Length; j++)
        {
          maskData[i * (width - 1) + (j - 1)] = 1f;
        }
      }
      torch.Tensor mask = torch.tensor(maskData, new long[] { rows.Length, width - 1 }, torch.float32, device);
      torch.Tensor logits = model.forward(input).narrow(1, 0, width - 1);
      torch.Tensor targets = input.narrow(1, 1, width - 1);
      torch.Tensor logProbs = torch.nn.functional.log_softmax(logits.to(torch.float32), -1).gather(-1, targets.unsqueeze(-1)).squeeze(-1);
      return Tuple.Create(logProbs, mask);
    }

    /// <summary>
    /// RL with verifiable rewards: for each batch of prompts, GroupSize completions per prompt
    /// are sampled, scored with the composite of the rewards against the reference answer, and
    /// turned into advantages (groupAdvantages); then MiniBatchIterations updates of each group of
    /// batches (trainInGroups) maximize the clipped surrogate min(ρ·A, clip(ρ, 1 ± ClipEpsilon)·A)
    /// per completion token, ρ the ratio
    /// to the sampling policy, less KlCoefficient times the k3 estimate of the KL divergence to
    /// the frozen reference. onReward gets each batch's mean reward before its updates are
    /// reported. Returns the last step's loss.
    /// </summary>
    public static float trainRl(
      Model.CyvivexModel policy,
      Model.CyvivexModel reference,
      Microsoft.ML.Tokenizers.BpeTokenizer tokenizer,
      Types.TokenizedRlPrompt[] prompts,
      Types.RlConfig config,
      FSharpList<Types.WeightedReward> rewards,
      int endToken,
      torch.Device device,
      FSharpFunc<int, FSharpFunc<float, Unit>> onReward,
      FSharpFunc<FineTuningStepInfo, Unit> onStep)
    {
      var composite = RewardFunctions.compositeReward(rewards);
      int batchIndex = 0;
      // Dropout stays off in RL, so the ratio to the sampling policy starts at exactly 1.
      policy.eval();
      reference.eval();
      return trainInGroups(policy, prompts, config.TrainingConfig, Math.Max(1, config.MiniBatchIterations),
        batch =>
        {
          var rows = new List<int[]>();
          var promptLengths = new List<int>();
          var advantages = new List<float>();
          var allRewards = new List<float>();
          foreach (var prompt in batch)
          {
            int[][] completions = sampleCompletions(policy, prompt.PromptIds, config.GroupSize, config.MaxCompletionLength, config.Temperature, endToken, device);
            string promptText = Tokenizer.decode(tokenizer, prompt.PromptIds);
            // The end token closes the answer and is no part of what the rewards read.
            float[] scores = completions
              .Select(c => FSharpFunc<string, string>.InvokeFast(composite, promptText, Tokenizer.decode(tokenizer, c.TakeWhile(t => t != endToken).ToArray()), prompt.GroundTruthAnswer))
              .ToArray();
            allRewards.AddRange(scores);
            advantages.AddRange(groupAdvantages(config.Algorithm, scores));
            foreach (int[] c in completions)
            {
              rows.Add(prompt.PromptIds.Concat(c).ToArray());
              promptLengths.Add(prompt.PromptLength);
            }
          }
          float[] adv = advantages.ToArray();
          if (config.Algorithm.IsReinforcePlusPlusBaseline && adv.Length > 1)
          {
            float mean = adv.Average();
            float std = (float)Math.Sqrt(adv.Select(a => (a - mean) * (a - mean)).Average());
            adv = adv.Select(a => (a - mean) / (std + 1e-4f)).ToArray();
          }
          batchIndex++;
          FSharpFunc<int, float>.InvokeFast(onReward, batchIndex, allRewards.Average());
          var rollout = new Rollout { Rows = rows.ToArray(), PromptLengths = promptLengths.ToArray() };
          using (var rolloutScope = torch.NewDisposeScope())
          using (torch.no_grad())
          {
            rollout.OldLogProbs = completionTokenLogProbs(policy, rollout.Rows, rollout.PromptLengths, device).Item1.detach().MoveToOuterDisposeScope();
            rollout.RefLogProbs = completionTokenLogProbs(reference, rollout.Rows, rollout.PromptLengths, device).Item1.detach().MoveToOuterDisposeScope();
          }
          rollout.Advantages = torch.tensor(adv, torch.float32, device).unsqueeze(1);
          return rollout;
        },
        rollout =>
        {
          var (logProbs, mask) = completionTokenLogProbs(policy, rollout.Rows, rollout.PromptLengths, device);
          torch.Tensor ratio = (logProbs - rollout.OldLogProbs).exp();
          torch.Tensor surrogate = torch.minimum(ratio * rollout.Advantages, ratio.clamp(1.0 - config.ClipEpsilon, 1.0 + config.ClipEpsilon) * rollout.Advantages);
          torch.Tensor logRatioRef = rollout.RefLogProbs - logProbs;
          torch.Tensor kl = logRatioRef.exp() - logRatioRef - 1.0;
          torch.Tensor perToken = -(surrogate - kl * (double)config.KlCoefficient);
          return (perToken * mask).sum() / mask.sum().clamp_min(1.0);
        },
        rollout => rollout.Rows.Sum(r => (long)r.Length), onStep);
    }

    /// <summary>
    /// One RL rollout batch: prompt + completion rows with their prompt lengths, the advantages
    /// [rows, 1], and the sampling policy's and the reference's completion-token log-probabilities.
    /// </summary>
    internal sealed class Rollout : IDisposable
    {
      internal int[][] Rows;
      internal int[] PromptLengths;
      internal torch.Tensor Advantages;
      internal torch.Tensor OldLogProbs;
      internal torch.Tensor RefLogProbs;

      public void Dispose()
      {
        Advantages.Dispose();
        OldLogProbs.Dispose();
        RefLogProbs.Dispose();
      }
    }
  }
}
