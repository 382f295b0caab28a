-- Private Pilot (PVT) learning content, version 1: the whole content database.
CREATE TABLE chapter(id INTEGER PRIMARY KEY, number INTEGER NOT NULL, name TEXT NOT NULL);
CREATE TABLE acs_code(id INTEGER PRIMARY KEY, code TEXT NOT NULL, description TEXT);
CREATE TABLE learning_code(id INTEGER PRIMARY KEY, code TEXT NOT NULL, description TEXT);
CREATE TABLE figure(id INTEGER PRIMARY KEY, name TEXT NOT NULL, file TEXT NOT NULL);
-- figures_in_options: 1 when the question's figures show the answer options; audio: file name in the files folder
CREATE TABLE question(id INTEGER PRIMARY KEY, chapter_id INTEGER NOT NULL, acs_code_id INTEGER, faa_id TEXT, checkride_id INTEGER, text TEXT NOT NULL, explanation TEXT, reference TEXT, figures_in_options INTEGER NOT NULL DEFAULT 0, audio TEXT);
-- position: 0 for A, 1 for B, 2 for C
CREATE TABLE answer(question_id INTEGER NOT NULL, position INTEGER NOT NULL, text TEXT NOT NULL, correct INTEGER NOT NULL DEFAULT 0, PRIMARY KEY(question_id, position));
CREATE TABLE question_test(question_id INTEGER NOT NULL, test_id INTEGER NOT NULL, PRIMARY KEY(question_id, test_id));
CREATE TABLE question_figure(question_id INTEGER NOT NULL, figure_id INTEGER NOT NULL, PRIMARY KEY(question_id, figure_id));
CREATE TABLE question_learning_code(question_id INTEGER NOT NULL, learning_code_id INTEGER NOT NULL, PRIMARY KEY(question_id, learning_code_id));

INSERT INTO chapter VALUES
(1, 1, 'Aerodynamics and Airplane Systems'),
(2, 2, 'Weather'),
(3, 3, 'Regulations, Airspace and Performance');

INSERT INTO acs_code VALUES
(1, 'PA.I.B.K1', 'Certification requirements, recent flight experience and recordkeeping'),
(2, 'PA.I.C.K3', 'Meteorology: stability, fronts, fog, thunderstorms'),
(3, 'PA.I.E.K1', 'Types of airspace and their operating rules'),
(4, 'PA.I.F.K1', 'Performance charts and density altitude'),
(5, 'PA.I.G.K1', 'Airplane systems and instruments'),
(6, 'PA.VII.B.K1', 'Aerodynamics of stalls'),
(7, 'PA.IX.A.K1', 'Emergency descent');

INSERT INTO learning_code VALUES
(1, 'PLT168', 'Recall aerodynamics - angle of attack and stalls'),
(2, 'PLT242', 'Recall aerodynamics - lift and drag'),
(3, 'PLT337', 'Recall aircraft systems - ignition and magnetos'),
(4, 'PLT088', 'Interpret airspeed indicator markings'),
(5, 'PLT059', 'Interpret information on a METAR'),
(6, 'PLT511', 'Recall weather - atmospheric stability'),
(7, 'PLT495', 'Recall weather - thunderstorms and fog'),
(8, 'PLT447', 'Recall regulations - pilot currency'),
(9, 'PLT040', 'Interpret airspace classes on charts'),
(10, 'PLT005', 'Calculate density altitude'),
(11, 'PLT444', 'Recall regulations - pilot in command responsibility');

INSERT INTO figure VALUES
(1, 'Figure 2', 'fig2.png'),
(2, 'Figure 5', 'fig5.png'),
(3, 'Figure 8', 'fig8.png'),
(4, 'Figure 12', 'fig12.png'),
(5, 'Figure 20', 'fig20.png');

INSERT INTO question VALUES
(101, 1, 6, 'PVT-101', 1101, 'The angle of attack at which an airplane wing stalls will',
 'A given wing always stalls at the same <b>critical angle of attack</b>, whatever the airspeed, weight, load factor or density altitude.', 'FAA-H-8083-25 (Aerodynamics of Flight)', 0, 'pvt-aero.wav'),
(102, 1, 6, 'PVT-102', 1102, '(Refer to Figure 5.) Which illustration shows the wing at its critical angle of attack?',
 'Illustration 3 shows the airflow separating from the upper surface: the wing has reached its critical angle of attack and stalls.', 'FAA-H-8083-25 (Aerodynamics of Flight)', 1, NULL),
(103, 1, 5, 'PVT-103', 1103, 'Which statement relates to Bernoulli''s principle?',
 'Air flowing faster over the curved upper surface of the airfoil has a lower pressure than the air below it; the difference produces lift.', 'FAA-H-8083-25 (Aerodynamics of Flight)', 0, 'pvt-aero.wav'),
(104, 1, 5, 'PVT-104', 1104, 'If the ground wire between the magneto and the ignition switch becomes disconnected, the most noticeable result will be that the engine',
 'With the ground wire broken the magneto cannot be switched off: it stays <b>hot</b>, and moving the propeller by hand may start the engine.', 'FAA-H-8083-25 (Aircraft Systems)', 0, 'pvt-aero.wav'),
(105, 1, 5, 'PVT-105', 1105, '(Refer to Figure 2.) What is the full flap operating range for the airplane?',
 'The white arc of the airspeed indicator is the full flap operating range: from the stall speed in the landing configuration (60 MPH) to the maximum flap extended speed (100 MPH).', 'FAA-H-8083-25 (Flight Instruments)', 0, NULL),
(106, 2, 2, 'PVT-106', 1106, '(Refer to Figure 12.) The METAR for KINK reads: KINK 121845Z 11012G18KT 15SM SKC 25/17 A3000. What is the wind?',
 'METAR winds are given in degrees true and knots: <b>11012G18KT</b> is 110 degrees true at 12 knots, gusts to 18 knots.', 'AC 00-45 (Aviation Weather Services)', 0, 'pvt-weather.wav'),
(107, 2, 2, 'PVT-107', 1107, 'What are characteristics of stable air?',
 'Stable air gives stratiform clouds, smooth air, fair to poor visibility and steady precipitation.', 'FAA-H-8083-28 (Aviation Weather Handbook)', 0, 'pvt-weather.wav'),
(108, 2, 2, 'PVT-108', 1108, 'What conditions are necessary for the formation of thunderstroms?',
 'A thunderstorm needs a lifting force, high humidity (moist air) and unstable conditions.', 'FAA-H-8083-28 (Aviation Weather Handbook)', 0, 'pvt-weather.wav'),
(109, 2, 2, 'PVT-109', 1109, 'In which situation is advection fog most likely to form?',
 'Advection fog forms when moist air moves over a colder surface, typically air moving inland from the coast in winter.', 'FAA-H-8083-28 (Aviation Weather Handbook)', 0, NULL),
(110, 3, 1, 'PVT-110', 1110, 'To act as pilot in command of an aircraft carrying passengers, a pilot must have made at least three takeoffs and three landings in an aircraft of the same category, class and (if required) type within the preceding',
 'Passenger-carrying currency: three takeoffs and landings in the preceding <b>90 days</b>.', '14 CFR 61.57', 0, 'pvt-regs.wav'),
(111, 3, 3, 'PVT-111', 1111, '(Refer to Figure 20.) A dashed magenta line surrounds the airport on the sectional chart excerpt. What does it indicate?',
 'A dashed magenta line marks Class E airspace that extends upward from the surface; a magenta vignette marks Class E beginning at 700 feet AGL.', 'FAA-H-8083-25 (Airspace)', 0, NULL),
(112, 3, 4, 'PVT-112', 1112, '(Refer to Figure 8.) Determine the density altitude for these conditions: altimeter setting 30.35, runway temperature +25 &deg;F, airport elevation 3,894 feet MSL.',
 'Pressure altitude is 3,894 - 392 = 3,502 feet. At that altitude and -4 &deg;C (12 &deg;C colder than standard) the chart gives about 2,000 feet.', 'FAA-H-8083-25 (Aircraft Performance)', 0, NULL),
(113, 3, 1, 'PVT-113', 1113, 'Who is responsible for determining if an aircraft is in condition for safe flight?',
 'The pilot in command is responsible for determining whether the aircraft is in condition for safe flight.', '14 CFR 91.7', 0, 'pvt-regs.wav');

INSERT INTO answer VALUES
(101, 0, 'increase if the CG is moved forward.', 0), (101, 1, 'change with an increase in gross weight.', 0), (101, 2, 'remain the same regardless of gross weight.', 1),
(102, 0, 'Illustration 1.', 0), (102, 1, 'Illustration 2.', 0), (102, 2, 'Illustration 3.', 1),
(103, 0, 'For every action there is an equal and opposite reaction.', 0),
(103, 1, 'An additional upward force is generated as the lower surface of the wing deflects air downward.', 0),
(103, 2, 'Air traveling faster over the curved upper surface of an airfoil causes lower pressure on the top surface.', 1),
(104, 0, 'will run very rough.', 0), (104, 1, 'cannot be started with the switch in the BOTH position.', 0),
(104, 2, 'could accidentally start if the propeller is moved with fuel in the cylinder.', 1),
(105, 0, '60 to 100 MPH.', 1), (105, 1, '60 to 208 MPH.', 0), (105, 2, '65 to 165 MPH.', 0),
(106, 0, '110 degrees true at 12 knots, gusts to 18 knots.', 1), (106, 1, '110 degrees magnetic at 12 knots, gusts to 18 knots.', 0),
(106, 2, '180 degrees true at 11 knots, gusts to 12 knots.', 0),
(107, 0, 'Good visibility and steady precipitation.', 0), (107, 1, 'Poor visibility and steady precipitation.', 1),
(107, 2, 'Poor visibility and intermittent precipitation.', 0),
(108, 0, 'High humidity, lifting force and unstable conditions.', 1), (108, 1, 'High humidity, high temperature and cumulus clouds.', 0),
(108, 2, 'Lifting force, moist air and extensive cloud cover.', 0),
(109, 0, 'A warm, moist air mass on the windward side of mountains.', 0), (109, 1, 'An air mass moving inland from the coast in winter.', 1),
(109, 2, 'A light breeze blowing colder air out to sea.', 0),
(110, 0, '90 days.', 1), (110, 1, '12 calendar months.', 0), (110, 2, '24 calendar months.', 0),
(111, 0, 'Class D airspace from the surface.', 0), (111, 1, 'Class E airspace extending upward from the surface.', 1),
(111, 2, 'Class E airspace beginning at 700 feet AGL.', 0),
(112, 0, '2,000 feet MSL.', 1), (112, 1, '2,900 feet MSL.', 0), (112, 2, '3,500 feet MSL.', 0),
(113, 0, 'A certificated aircraft mechanic.', 0), (113, 1, 'The pilot in command.', 1), (113, 2, 'The owner or operator.', 0);

INSERT INTO question_test VALUES
(101, 1), (102, 1), (103, 1), (104, 1), (105, 1), (106, 1), (107, 1), (108, 1), (109, 1), (110, 1), (111, 1), (112, 1), (113, 1),
(101, 2), (103, 2), (104, 2), (106, 2), (107, 2), (110, 2), (113, 2);

INSERT INTO question_figure VALUES (102, 2), (105, 1), (106, 4), (111, 5), (112, 3);

INSERT INTO question_learning_code VALUES
(101, 1), (102, 1), (103, 2), (104, 3), (105, 4), (106, 5), (107, 6), (108, 7), (109, 7), (110, 8), (111, 9), (112, 10), (113, 11);
