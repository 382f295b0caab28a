-- Private Pilot (PVT) learning content, version 2: a patch over version 1 (one question corrected, one added).
UPDATE question SET text = 'What conditions are necessary for the formation of thunderstorms?' WHERE id = 108;

INSERT INTO acs_code VALUES (8, 'PA.I.H.K1', 'Human factors: hypoxia and supplemental oxygen');
INSERT INTO question VALUES
(114, 3, 8, 'PVT-114', 1114, 'Unless each occupant is provided with supplemental oxygen, no person may operate a civil aircraft of U.S. registry above a cabin pressure altitude of',
 'Above a cabin pressure altitude of <b>15,000 feet MSL</b> each occupant must be provided with supplemental oxygen.', '14 CFR 91.211', 0, 'pvt-regs.wav');
INSERT INTO answer VALUES
(114, 0, '12,500 feet MSL.', 0), (114, 1, '14,000 feet MSL.', 0), (114, 2, '15,000 feet MSL.', 1);
INSERT INTO question_test VALUES (114, 1), (114, 2);
INSERT INTO learning_code VALUES (12, 'PLT330', 'Recall physiology - supplemental oxygen');
INSERT INTO question_learning_code VALUES (114, 12);
