namespace categories.Objects
{
	/// <summary>
	/// Методы расчета
	/// </summary>
	internal enum TCalcEfMethod 
	{ 
		/// <summary>
		/// Members number from 0 in declaration order; inserting or reordering shifts every later
		/// value.
		/// </summary>
		ceSPG,
		ceSUG,
		ceOil,
		ceLiquid, 
		ceSolid,
		/// <summary>
		/// Ручной ввод с результатами анализа
		/// </summary>
		ceManual,
		/// <summary>
		/// Бензин
		/// </summary>
		ceGasoline,
		ceDiesel,
		ceMineralOil
	};

	/// <summary>
	/// Способы очистки
	/// </summary>
	internal enum TCleaningType 
	{ 
		ctManual06, 
		ctManual07, 
		ctMechanic07, 
		ctMechanic09 
	};

	/// <summary>
	/// Состояние смеси газопаровоздушной (ГПВС), образующейся при разгерметизации оборудования
	/// </summary>
	public enum TExplosionMixtureCondition
	{
		/// <summary>
		/// Для оборудования, аппаратов и трубопроводов, которые могут прекратить или снизить подачу в них горючего вещества
		/// </summary>
        emcWorking, 
		/// <summary>
		/// Для трубопроводов, которые не могут прекратить поступление в них горючего вещества
		/// </summary>
		emcBreakage
	};

	internal enum TFormulaType 
	{ 
		ft22, 
		ft23	
	}

    /// <summary>
    /// Специфика для классификации по ПУЭ
    /// </summary>
    public enum TClassPUESpecificity
    {
        /// <summary>
        /// csNone is 0, so an unassigned field or default(TClassPUESpecificity) holds it.
        /// </summary>
        csNone,
        csAmmiak,
        csHydrogen,
        csLaboratory
    }
}
